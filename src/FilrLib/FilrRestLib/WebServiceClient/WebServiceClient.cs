using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.ServiceModel.Web;
using System.Text;
using System.Threading;
using FilrLib;

namespace FilrRestLib
{
  /// <summary>
  /// Implements IWebServiceImpl by forwarding to a channel of the same interface, so this object
  /// can stand in for the raw channel while adding header injection, status capture and exception
  /// translation.
  /// </summary>
  public class WebServiceClient : IWebServiceImpl, IDisposable
  {
    /// <summary>
    /// Name of the current-user certificate store that ValidateServerCertificate opens when the
    /// server certificate has chain or name errors.
    /// </summary>
    public const string CERTIFICATE_TRUST_STORE_NAME = "Trust";

    private static readonly FilrLog.IFilrLog _log = FilrLog.FilrLogManager.GetLogger(typeof(WebServiceClient));
    /// <summary>
    /// Channel proxy created by cf.CreateChannel in initializeClient; the typed wrappers cast it to
    /// IContextChannel to open an OperationContextScope, so they need initializeClient to have
    /// succeeded.
    /// </summary>
    private IWebServiceImpl client;
    /// <summary>
    /// Host used to build the URLs; a null or empty name is replaced by a default host, and
    /// IsValidCredentials compares against the stored value.
    /// </summary>
    private string mServer;
    /// <summary>
    /// Value for the OAuthorization header; the HTTP helpers skip that header when it is empty,
    /// while the typed wrappers always add it.
    /// </summary>
    private string token = string.Empty;
    /// <summary>
    /// Factory that owns the channel and stores the Basic user name and password; getEncodedCreds,
    /// createHttpRequestHandler and the content-type POST read the credentials back from here, so
    /// they also need initializeClient to have run.
    /// </summary>
    private WebChannelFactory<IWebServiceImpl> cf;
    /// <summary>
    /// Base address ending in /rest; every raw URL handed to the HTTP helpers is appended to its
    /// string form.
    /// </summary>
    private System.Uri uri;
    /// <summary>
    /// Transport mode makes the binding use HTTPS, with the Basic credentials carried at the
    /// transport level.
    /// </summary>
    private WebHttpSecurityMode mode = WebHttpSecurityMode.Transport;
    /// <summary>
    /// Bytes requested per Read in GET_File; the download buffer holds 260 such chunks and is
    /// flushed once more than 256 chunks' worth has accumulated.
    /// </summary>
    private int MAX_SIZE = 4096;
    /// <summary>
    /// Timeout in milliseconds (15 seconds) put on each HttpWebRequest built by
    /// createHttpRequestHandler.
    /// </summary>
    private int httpTimeout = 15000;
    /// <summary>
    /// Supplied by the owner and invoked when a raw request fails with
    /// WebExceptionStatus.TrustFailure; its bool result is ignored.
    /// </summary>
    private Func<bool> accountReset;
    /// <summary>
    /// HttpWebRequest used only as a holder for proxy settings; no request is sent through it in
    /// this class, but its Proxy is copied onto every raw request and into
    /// WebRequest.DefaultWebProxy.
    /// </summary>
    private HttpWebRequest _proxy = null;
    private readonly HttpStatusCode NOT_MODIFIED_STATUS_CODE = HttpStatusCode.NotModified; // When modified header is present and no modifications since that time, httpwebrequest.Response throws an exception with not modified status code. 

    /// <summary>
    /// Status of the most recent typed call, shared by all calls on this instance: clearReturnInfo
    /// resets it to OK, setReturnInfo copies it from the response, and doExceptionHandling sets
    /// Unauthorized or InternalServerError on failures.
    /// </summary>
    public HttpStatusCode statusCode { get; private set; }

    public HttpStatusCode getStatusCode()
    {
      return statusCode;
    }

    /// <summary>
    /// Reason text paired with statusCode; null after clearReturnInfo, otherwise the response's
    /// status description or an exception message.
    /// </summary>
    public string statusDescription { get; private set; }

    public string getStatusDescription()
    {
      return statusDescription;
    }

    /// <summary>
    /// Stores the trust-failure callback and turns off legacy path handling and long-path blocking
    /// in System.IO, so local paths beyond the classic MAX_PATH limit are accepted; these
    /// AppContext switches are process-wide, not per instance.
    /// </summary>
    public WebServiceClient(Func<bool> accountResetDelegate)
    {
      accountReset = accountResetDelegate;
      AppContext.SetSwitch("Switch.System.IO.UseLegacyPathHandling", false);
      AppContext.SetSwitch("Switch.System.IO.BlockLongPaths", false);
    }

    /// <summary>
    /// Static logger shared by every instance, including the static ValidateServerCertificate and
    /// getProxy.
    /// </summary>
    public static FilrLog.IFilrLog Log
    {
      get { return _log; }
    }

    public void initializeProxy(string serverName, ushort portNumber)
    {
      string protocolString = "https";
      mServer = serverName;
      if (string.IsNullOrEmpty(mServer))
      {
        mServer = "server.example";
      }
      if (portNumber == 0)
      {
        _proxy = (HttpWebRequest)HttpWebRequest.Create(protocolString + @"://" + mServer + @"/rest");
      }
      else
      {
        _proxy = (HttpWebRequest)HttpWebRequest.Create(protocolString + @"://" + mServer + @":" + portNumber + @"/rest");
      }
      getProxy(ref _proxy);
      updateProxyAuth(ref _proxy);
    }

    /// <summary>
    /// Null until initializeClient has built uri.
    /// </summary>
    public System.Uri FilrURL
    {
      get { return uri; }
    }

    /// <summary>
    /// Explicit IDisposable implementation, so the factory is closed only through an IDisposable
    /// reference or a using block.
    /// </summary>
    void IDisposable.Dispose()
    {
      Dispose(true);
    }

    /// <summary>
    /// Closes the channel factory only on an explicit dispose; from the finalizer (isDisposing
    /// false) cf is left alone, since other managed objects may already be finalized at that point.
    /// Setting cf to null makes StateOpen false and keeps a second dispose from closing it again.
    /// </summary>
    protected virtual void Dispose(bool isDisposing)
    {
      if (isDisposing && cf != null)
      {
        cf.Close();
        cf = null;
      }
    }

    /// <summary>
    /// Finalizer side of the dispose pattern; it does not touch cf.
    /// </summary>
    ~WebServiceClient()
    {
      Dispose(false);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// True only when a factory exists and has reached CommunicationState.Opened; false before
    /// initializeClient and after Dispose, because cf is null then.
    /// </summary>
    public bool StateOpen
    {
      get
      {
        bool retVal = false;
        if (cf != null && CommunicationState.Opened == cf.State)
        {
          retVal = true;
        }
        return retVal;
      }
    }

    /// <summary>
    /// Prefix test against FilrRestStrings.SuccessString; a reply containing that text anywhere but
    /// the start is not a success, and a null reply throws NullReferenceException.
    /// </summary>
    public bool ReplyIsSuccess(string reply)
    {
      if (reply.StartsWith(FilrRestStrings.SuccessString))
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Builds the WCF side: base uri, binding, factory with Basic credentials, and the channel that
    /// is both kept in client and returned. It also installs the process-wide certificate callback
    /// and TLS protocol set, which affect every HttpWebRequest in the process, not only this
    /// instance. Requires initializeProxy first because it reads _proxy.Proxy. Failures are
    /// rethrown: 401 messages and SecurityNegotiationException unchanged, a CommunicationException
    /// with an inner cause as a plain Exception carrying the inner message.
    /// </summary>
    public IWebServiceImpl initializeClient(string serverName, ushort portNumber, string username, string credential,
      string token)
    {
      // Drops the reference to any earlier channel so a fresh one is built below.
      if (client != null)
      {
        client = null;
      }

      if (client == null)
      {
        string protocolString = "https";
        int count = 0;
        // The token is stored before anything can fail, so the HTTP helpers send it even if
        // building the channel throws.
        this.token = token;
        mServer = serverName;
        if (string.IsNullOrEmpty(mServer))
        {
          mServer = "server.example";
        }
        bool retry = false;
        do
        {
          retry = false;
          try
          {
            if (portNumber == 0)
            {
              uri = new System.Uri(protocolString + @"://" + mServer + @":" + 443 + @"/rest");
            }
            else
            {
              uri = new System.Uri(protocolString + @"://" + mServer + @":" + portNumber + @"/rest");
            }

            var binding = new WebHttpBinding();

            // Quota and size limits are raised to Int32.MaxValue so large replies are not rejected
            // by the default reader quotas and the 64 KB MaxReceivedMessageSize.
            binding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
            binding.MaxReceivedMessageSize = Int32.MaxValue;

            // Ten-minute send and receive timeouts apply to the typed calls only; the raw HTTP
            // helpers use httpTimeout instead.
            binding.ReceiveTimeout = TimeSpan.FromMinutes(10);
            binding.SendTimeout = TimeSpan.FromMinutes(10);

            binding.Security.Mode = mode;
            binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;

            cf = new WebChannelFactory<IWebServiceImpl>(binding, uri);

            // Lifts the object-graph item limit on each operation that carries a
            // DataContractSerializer behavior, so long or deeply nested replies deserialize;
            // operations without that behavior are left as they are.
            foreach (OperationDescription op in cf.Endpoint.Contract.Operations)
            {
              var dataContractBehavior =
                op.Behaviors.Find<DataContractSerializerOperationBehavior>();
              if (dataContractBehavior != null)
              {
                dataContractBehavior.MaxItemsInObjectGraph = Int32.MaxValue;
              }
            }

            // WCF sends these for Basic transport authentication, and they are also the source
            // that getEncodedCreds and the raw HTTP helpers read back.
            cf.Credentials.UserName.UserName = username;
            cf.Credentials.UserName.Password = credential;
            // Makes the proxy loaded by initializeProxy the process default, which the WCF HTTP
            // transport uses; a null _proxy throws here and the catch rethrows that exception
            // unchanged.
            WebRequest.DefaultWebProxy = _proxy.Proxy;

            // CreateChannel builds the proxy object without contacting the server, so bad
            // credentials surface on the first typed call rather than here.
            client = cf.CreateChannel();
            // Global callback: it replaces any server-certificate callback set elsewhere in the
            // process.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
            // Limits ServicePointManager to TLS 1.0, 1.1 and 1.2 for connections made after this
            // point.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls
                                                              | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            Thread.Sleep(250);

            if (statusDescription != null && statusDescription.StartsWith(@"Error: "))
            {
              retry = false;
            }
          }
          catch (Exception ce)
          {
            // Errors whose message mentions 401 are rethrown unchanged, before the
            // CommunicationException branch could rewrite them.
            if (ce.Message.Contains(@"401"))
            {
              throw ce;
            }

            // Negotiation failures keep their own type; SecurityNegotiationException derives from
            // CommunicationException, so this test has to come before the general branch.
            var fse = ce as SecurityNegotiationException;
            if (fse != null)
            {
              throw ce;
            }

            // Other communication errors with an inner cause record InternalServerError and the
            // inner message, then throw a plain Exception with that message, so the original
            // exception type is not passed up.
            var cme = ce as CommunicationException;
            if (cme != null && cme.InnerException != null)
            {
              statusCode = HttpStatusCode.InternalServerError;
              statusDescription = cme.InnerException.Message;
              throw new Exception(cme.InnerException.Message);
            }

            throw ce;
          }
        } while (count <= 1 && retry != false);
      }

      return client;
    }

    /// <summary>
    /// Compares the arguments with the credentials in cf and with mServer using ordinal string
    /// equality, and returns true when no factory exists yet. Because an empty server name was
    /// replaced by the default host during initialization, passing that same empty name again
    /// compares unequal and yields false. Any exception while reading cf also yields false.
    /// </summary>
    public bool IsValidCredentials(string server, string userName, string password)
    {
      bool retVal = true;
      try
      {
        if (cf != null)
        {
          if (userName != cf.Credentials.UserName.UserName || password != cf.Credentials.UserName.Password ||
              server != mServer)
          {
            retVal = false;
          }
        }
      }
      catch (Exception)
      {
        retVal = false;
      }
      return retVal;
    }

    /// <summary>
    /// Builds a Basic Authorization value. The arguments only serve as a null check; the encoded
    /// pair always comes from cf's stored credentials. Example: user a and password b give a:b,
    /// UTF-8 bytes 61 3A 62, Base64 YTpi, result Basic YTpi. Either argument null gives an empty
    /// string, and with cf null the else branch throws NullReferenceException.
    /// </summary>
    private string getEncodedCreds(string UserName, string Password)
    {
      if (UserName == null || Password == null)
      {
        return "";
      }
      else
      {
        byte[] bytes = new UTF8Encoding().GetBytes(cf.Credentials.UserName.UserName + ":" + cf.Credentials.UserName.Password);
        return "Basic " + Convert.ToBase64String(bytes);
      }
    }

    /// <summary>
    /// Resolves FilrRestStrings.localhost and reports whether senderAddress parses to one of its
    /// addresses. A DNS failure, an address that does not parse (TryParse leaves null, which equals
    /// no address) or no match all give false.
    /// </summary>
    private bool isLocalHost(string senderAddress)
    {
      bool retVal = false;
      IPHostEntry host = null;
      try
      {
        host = Dns.GetHostEntry(FilrRestStrings.localhost);
      }
      catch
      {
      }
      if (host != null)
      {
        for (int i = 0; i < host.AddressList.Length; i++)
        {
          IPAddress localHostIP = null;
          IPAddress.TryParse(senderAddress, out localHostIP);
          if (host.AddressList[i].Equals(localHostIP))
          {
            retVal = true;
            break;
          }
        }
      }
      return retVal;
    }

    /// <summary>
    /// Stores the status information for a failed service call and rethrows the exception in a form the upper layers understand.
    /// </summary>
    /// <param name="ce"></param>
    private void doExceptionHandling(Exception ce)
    {
      // MessageSecurityException and SecurityNegotiationException both derive from
      // CommunicationException, so they are tested first; otherwise the general branch below would
      // treat them as server errors. For a MessageSecurityException, a server error body inside an
      // inner WebException becomes a FilrWebException with the code and message parsed from that
      // body.
      MessageSecurityException mex = ce as MessageSecurityException;
      if (mex != null)
      {
        if (ce.InnerException is WebException)
        {
          FilrWebExceptionData filrWebExceptionData = GetFilrWebExceptionData((WebException)ce.InnerException);
          if (filrWebExceptionData != null)
          {
            throw new FilrWebException(filrWebExceptionData.ExceptionCode, filrWebExceptionData.ExceptionMessage);
          }
        }

        // Without a parsable body, an inner cause is treated as an authentication failure: status
        // becomes Unauthorized and a new MessageSecurityException carries the inner message; one
        // without an inner cause is rethrown unchanged.
        if (ce.InnerException != null)
        {
          statusCode = HttpStatusCode.Unauthorized;
          statusDescription = ce.Message;
          throw new MessageSecurityException(ce.InnerException.Message);
        }
        else
        {
          throw ce;
        }
      }
      // Negotiation failures always propagate; the status is set to Unauthorized only when an
      // inner cause exists, otherwise the OK left by clearReturnInfo stays.
      SecurityNegotiationException sex = ce as SecurityNegotiationException;
      if (sex != null)
      {
        if (ce.InnerException != null)
        {
          statusCode = HttpStatusCode.Unauthorized;
          statusDescription = ce.Message;
        }
        throw ce;
      }

      // The only path that returns normally: a CommunicationException without an inner cause reads
      // the real HTTP status through setReturnInfo, and the calling wrapper then returns its null
      // default. Any exception that is not a CommunicationException is rethrown at the end.
      CommunicationException cex = ce as CommunicationException;
      if (cex != null)
      {
        if (ce.InnerException != null)
        {
          statusCode = HttpStatusCode.InternalServerError;
          statusDescription = ce.InnerException.Message;
          throw new Exception(ce.InnerException.Message);
        }
        else
        {
          setReturnInfo();
          return;
        }
      }
      throw ce;
    }

    /// <summary>
    /// Gets the statusCode and statusDescription from the context and store it in this object, so that these can be returned to upper layers.
    /// </summary>
    private void setReturnInfo()
    {
      // WebOperationContext.Current refers to the call's response only inside the wrapper's
      // OperationContextScope, so this must run before that scope is disposed. Any failure, such
      // as no current context or no incoming response, is replaced by an Exception whose message
      // begins with Error:.
      try
      {
        IncomingWebResponseContext rsp;
        rsp = WebOperationContext.Current.IncomingResponse;

        statusCode = rsp.StatusCode;
        statusDescription = rsp.StatusDescription;
      }
      catch (Exception)
      {
        throw new Exception(@"Error: (Unable to parse statusCode & description");
      }
    }

    /// <summary>
    /// Resets the shared status to OK with no description at the start of each typed call, so a
    /// value left by an earlier call is not reported for this one.
    /// </summary>
    private void clearReturnInfo()
    {
      statusCode = HttpStatusCode.OK;
      statusDescription = null;
    }

    /// <summary>
    /// Reads the error response body of a WebException and converts it with
    /// FilrWebExceptionData.ConvertToFilrWebExceptionData. An empty body, a missing response, or
    /// any read or conversion failure yields null, which makes doExceptionHandling fall back to its
    /// generic handling.
    /// </summary>
    private FilrWebExceptionData GetFilrWebExceptionData(WebException webException)
    {
      FilrWebExceptionData filrWebExceptionData = null;
      try
      {
        using (var reader = new StreamReader(webException.Response.GetResponseStream()))
        {
          var serverMessage = reader.ReadToEnd();
          if (!string.IsNullOrEmpty(serverMessage))
          {
            filrWebExceptionData = FilrWebExceptionData.ConvertToFilrWebExceptionData(serverMessage);
          }
        }
      }
      catch
      {
      }

      return filrWebExceptionData;
    }

    /// <summary>
    /// Static because the same delegate is installed globally on ServicePointManager and per
    /// request in createHttpRequestHandler. No policy errors means accept. Chain or name errors
    /// defer to the trust store; any other error, such as RemoteCertificateNotAvailable, leaves
    /// retVal false and rejects the connection.
    /// </summary>
    private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
    {
      bool retVal = false;
      X509Store store = null;
      try
      {
        if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
        {
          return true;
        }

        if ((sslPolicyErrors & System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors) != 0
            || (sslPolicyErrors & System.Net.Security.SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
        {
          // Chain and name errors are accepted only for a certificate that has been added to the
          // current user's Trust store.
          store = new X509Store(CERTIFICATE_TRUST_STORE_NAME, StoreLocation.CurrentUser);
          store.Open(OpenFlags.ReadOnly);
          // Matching uses X509Certificate equality, which compares issuer and serial number,
          // against the certificates in the opened store.
          retVal = store.Certificates.Contains(certificate);
        }
      }
      catch (Exception ex)
      {
        // Failures opening or reading the store are logged and reject the certificate; the finally
        // still closes the store if it was created.
        Log.Error("Exception in WebServiceClient::ValidateServerCertificate() : [{0}]", new object[] {ex.ToString()});
        retVal = false;
      }
      finally
      {
        if (store != null)
          store.Close();
      }

      return retVal;
    }

    /// <summary>
    /// Creates a new request for every call, so headers and settings never carry over between
    /// calls. It reads cf for the Basic header and _proxy for the proxy, so both initializeClient
    /// and initializeProxy must have run. KeepAlive false gives each request its own connection,
    /// and Timeout covers GetResponse and GetRequestStream but not reading the response body, which
    /// HttpWebRequest governs with ReadWriteTimeout.
    /// </summary>
    private void createHttpRequestHandler(ref HttpWebRequest http, string url)
    {
      http = (HttpWebRequest)HttpWebRequest.Create(url);
      http.Headers["Authorization"] = getEncodedCreds(cf.Credentials.UserName.UserName, cf.Credentials.UserName.Password);
      // OAuthorization is sent only when a token is present.
      if (token != string.Empty && token != null)
      {
        http.Headers["OAuthorization"] = token;
      }
      http.KeepAlive = false;
      http.Timeout = httpTimeout;
      // The per-request callback applies the same trust rules even if the global
      // ServicePointManager callback is replaced elsewhere.
      http.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);

      http.Proxy = _proxy.Proxy;
    }

    public string GET(string url, bool retry = false)
    {
      string responseString = string.Empty;
      HttpWebRequest http = null;
      try
      {
        string finalRequestUrl = uri.ToString() + url;
        createHttpRequestHandler(ref http, finalRequestUrl);
        using (HttpWebResponse response = (HttpWebResponse)http.GetResponse())
        {
          using (var reader = new StreamReader(response.GetResponseStream()))
          {
            responseString = reader.ReadToEnd();
          }
        }
      }
      catch (WebException ex)
      {
        // A connect failure reloads the system proxy into _proxy and the process default before
        // the single retry.
        if (WebExceptionStatus.ConnectFailure == ex.Status)
        {
          Log.Error("Exception in WebServiceClient::GET({0})-[{1}]", new object[] {url, ex.ToString()});
          if (retry == false)
          {
            getProxy(ref _proxy);
            return GET(url, true);
          }
        }
        else if (WebExceptionStatus.ProtocolError == ex.Status && ex.ToString().Contains("(407) Proxy Authentication Required."))
        {
          // A 407 is detected by matching the exception text rather than the status code; proxy
          // credentials are reread before the single retry.
          Log.Info("Proxy Authentication failed. {0}", new object[] {ex.ToString()});
          if (retry == false)
          {
            updateProxyAuth(ref _proxy);
            return GET(url, true);
          }
        }
        else if (WebExceptionStatus.TrustFailure == ex.Status)
        {
          // Certificate validation failed: the owner's accountReset callback runs and the empty
          // result is returned without a retry.
          accountReset.Invoke();
        }
        else
        {
          Log.Error("Exception in WebServiceClient::GET([{0}]) - [{1}]", new object[] {url, ex.ToString()});
        }
      }
      catch (Exception e)
      {
        Log.Error("Exception in WebServiceClient::GET({0})-[{1}]", new object[] {url, e.ToString()});
      }
      return responseString;
    }

    /// <summary>
    /// Same request, retry and error rules as GET, but the body is copied into a MemoryStream and
    /// decoded by Image.FromStream; returns null on any failure, including a body that is not a
    /// valid image.
    /// </summary>
    public Image GET_Image(string url, bool retry = false)
    {
      Image returnImage = null;
      HttpWebRequest http = null;

      Stream stream;

      try
      {
        string finalRequestUrl = uri.ToString() + url;
        createHttpRequestHandler(ref http, finalRequestUrl);
        using (var response = (HttpWebResponse)http.GetResponse())
        {
          using (var reader = new StreamReader(response.GetResponseStream()))
          {
            // The MemoryStream is not disposed because an Image created by Image.FromStream needs
            // its stream to stay open for the image's lifetime.
            stream = new MemoryStream();
            reader.BaseStream.CopyTo(stream);
            returnImage = Image.FromStream(stream);
          }
        }
      }
      catch (WebException ex)
      {
        if (WebExceptionStatus.ConnectFailure == ex.Status)
        {
          Log.Error("Exception in WebServiceClient::GET({0})-[{1}]", new object[] { url, ex.ToString() });
          if (retry == false)
          {
            getProxy(ref _proxy);
            return GET_Image(url, true);
          }
        }
        else if (WebExceptionStatus.ProtocolError == ex.Status && ex.ToString().Contains("(407) Proxy Authentication Required."))
        {
          Log.Info("Proxy Authentication failed. {0}", new object[] { ex.ToString() });
          if (retry == false)
          {
            updateProxyAuth(ref _proxy);
            return GET_Image(url, true);
          }
        }
        else if (WebExceptionStatus.TrustFailure == ex.Status)
        {
          accountReset.Invoke();
        }
        else
        {
          Log.Error("Exception in WebServiceClient::GET_Image([{0}]) - [{1}]", new object[] { url, ex.ToString() });
        }
      }
      catch (Exception e)
      {
        Log.Error("Exception in WebServiceClient::GET_Image({0})-[{1}]", new object[] { url, e.ToString() });
      }
      return returnImage;
    }

    /// <summary>
    /// POST with a caller-chosen content type. Besides the Basic Authorization header from
    /// createHttpRequestHandler, the same credentials are set as a NetworkCredential, so
    /// HttpWebRequest can also answer an authentication challenge. The body is UTF-8 encoded and
    /// ContentLength is its byte count.
    /// </summary>
    public string POST(string url, string data, string strContentType, bool retry = false)
    {
      string returnString = string.Empty;
      HttpWebRequest http = null;
      try
      {
        string finalRequestUrl = uri.ToString() + url;
        createHttpRequestHandler(ref http, finalRequestUrl);

        NetworkCredential netCredential = new NetworkCredential
        (cf.Credentials.UserName.UserName,
         cf.Credentials.UserName.Password);

        http.Credentials = netCredential;
        http.Method = "POST";
        http.ContentType = strContentType;
        byte[] requestBytes = Encoding.UTF8.GetBytes(data);
        http.ContentLength = requestBytes.Length;

        using (var writer = http.GetRequestStream())
        {
          writer.Write(requestBytes, 0, requestBytes.Length);
        }
        using (HttpWebResponse response = (HttpWebResponse)http.GetResponse())
        {
          using (var reader = new StreamReader(response.GetResponseStream()))
          {
            returnString = reader.ReadToEnd();
          }
        }
      }
      catch (WebException ex)
      {
        if (WebExceptionStatus.ConnectFailure == ex.Status)
        {
          Log.Error("Exception in WebServiceClient::GET({0})-[{1}]", new object[] {url, ex.ToString()});
          if (retry == false)
          {
            getProxy(ref _proxy);
            return POST(url, data, strContentType, true);
          }
        }
        else if (WebExceptionStatus.ProtocolError == ex.Status && ex.ToString().Contains("(407) Proxy Authentication Required."))
        {
          Log.Info("Proxy Authentication failed. {0}", new object[] {ex.ToString()});
          if (retry == false)
          {
            updateProxyAuth(ref _proxy);
            return POST(url, data, strContentType, true);
          }
        }
        else if (WebExceptionStatus.TrustFailure == ex.Status)
        {
          accountReset.Invoke();
        }
        else
        {
          Log.Error("Exception in WebServiceClient::POST([{0}]) - [{1}]", new object[] {url, ex.ToString()});
        }
        // returnString is only assigned after the whole body is read, so a failed request here
        // returns the WebException text rather than an empty string, unlike the other helpers.
        if (string.IsNullOrEmpty(returnString))
        {
          returnString = ex.ToString();
        }
      }
      catch (Exception e)
      {
        Log.Error(@"Exception at WebServiceClient::POST(url,data,contenttype) - " + e.ToString());
      }
      return returnString;
    }

    /// <summary>
    /// JSON POST: same as the overload above except the content type is fixed to
    /// FilrStrings.ApplicationJsonString, no NetworkCredential is set, and a failure returns an
    /// empty string.
    /// </summary>
    public string POST(string url, string data, bool retry = false)
    {
      string returnString = string.Empty;
      HttpWebRequest http = null;
      try
      {
        string finalRequestUrl = uri.ToString() + url;
        createHttpRequestHandler(ref http, finalRequestUrl);
        http.Method = "POST";
        http.ContentType = FilrLib.FilrStrings.ApplicationJsonString;
        // ContentLength must be the UTF-8 byte count, which is larger than data.Length for
        // non-ASCII text.
        byte[] requestBytes = Encoding.UTF8.GetBytes(data);
        http.ContentLength = requestBytes.Length;
        using (var writer = http.GetRequestStream())
        {
          writer.Write(requestBytes, 0, requestBytes.Length);
        }
        using (HttpWebResponse response = (HttpWebResponse)http.GetResponse())
        {
          using (var reader = new StreamReader(response.GetResponseStream()))
          {
            returnString = reader.ReadToEnd();
          }
        }
      }
      catch (WebException ex)
      {
        if (WebExceptionStatus.ConnectFailure == ex.Status)
        {
          Log.Error("Exception in WebServiceClient::GET({0})-[{1}]", new object[] {url, ex.ToString()});
          if (retry == false)
          {
            getProxy(ref _proxy);
            return POST(url, data, true);
          }
        }
        else if (WebExceptionStatus.ProtocolError == ex.Status && ex.ToString().Contains("(407) Proxy Authentication Required."))
        {
          Log.Info("Proxy Authentication failed. {0}", new object[] {ex.ToString()});
          if (retry == false)
          {
            updateProxyAuth(ref _proxy);
            return POST(url, data, true);
          }
        }
        else if (WebExceptionStatus.TrustFailure == ex.Status)
        {
          accountReset.Invoke();
        }
        else
        {
          Log.Error("Exception in WebServiceClient::POST([{0}]) - [{1}]", new object[] {url, ex.ToString()});
        }
      }
      catch (Exception e)
      {
        Log.Error("Exception in WebServiceClient::POST({0})-[{1}]", new object[] {url, e.ToString()});
      }
      return returnString;
    }

    /// <summary>
    /// JSON PUT returning the response body, or an empty string on failure; same retry and
    /// trust-failure rules as GET.
    /// </summary>
    public string PUT(string url, string data, bool retry = false)
    {
      string returnString = string.Empty;
      HttpWebRequest http = null;
      try
      {
        string finalRequestUrl = uri.ToString() + url;
        createHttpRequestHandler(ref http, finalRequestUrl);
        http.Method = "PUT";
        http.ContentType = FilrLib.FilrStrings.ApplicationJsonString;
        http.ContentLength = data.Length;

        // The length set from data.Length above is replaced by the UTF-8 byte count here; for é
        // data.Length is 1 but the encoded length is 2, and only the byte count matches what is
        // written.
        byte[] requestBytes = Encoding.UTF8.GetBytes(data);
        http.ContentLength = requestBytes.Length;
        using (var writer = http.GetRequestStream())
        {
          writer.Write(requestBytes, 0, requestBytes.Length);
        }
        using (HttpWebResponse response = (HttpWebResponse)http.GetResponse())
        {
          using (var reader = new StreamReader(response.GetResponseStream()))
          {
            returnString = reader.ReadToEnd();
          }
        }
      }
      catch (WebException ex)
      {
        if (WebExceptionStatus.ConnectFailure == ex.Status)
        {
          Log.Error("Exception in WebServiceClient::GET({0})-[{1}]", new object[] {url, ex.ToString()});
          if (retry == false)
          {
            getProxy(ref _proxy);
            return PUT(url, data, true);
          }
        }
        else if (WebExceptionStatus.ProtocolError == ex.Status && ex.ToString().Contains("(407) Proxy Authentication Required."))
        {
          Log.Info("Proxy Authentication failed. {0}", new object[] {ex.ToString()});
          if (retry == false)
          {
            updateProxyAuth(ref _proxy);
            return PUT(url, data, true);
          }
        }
        else if (WebExceptionStatus.TrustFailure == ex.Status)
        {
          accountReset.Invoke();
        }
        else
        {
          Log.Error("Exception in WebServiceClient::PUT([{0}]) - [{1}]", new object[] {url, ex.ToString()});
        }
      }
      catch (Exception e)
      {
        Log.Error("Exception in WebServiceClient::PUT({0})-[{1}]", new object[] {url, e.ToString()});
      }
      return returnString;
    }

    /// <summary>
    /// Returns true only for 200 OK or 204 No Content; any other success code such as 202 gives
    /// false, and error statuses arrive as a WebException and also give false. An empty url is
    /// rejected before any request is built.
    /// </summary>
    public bool DELETE(string url, bool retry = false)
    {
      bool returnValue = false;
      HttpWebRequest http = null;
      try
      {
        if (string.IsNullOrEmpty(url))
        {
          Log.Error("Invalid Argument - FilrAPI::Delete()");
          return returnValue;
        }

        string finalRequestUrl = uri.ToString() + url;
        createHttpRequestHandler(ref http, finalRequestUrl);
        http.Method = "DELETE";
        using (HttpWebResponse response = (HttpWebResponse)http.GetResponse())
        {
          if (HttpStatusCode.OK == response.StatusCode || HttpStatusCode.NoContent == response.StatusCode)
          {
            returnValue = true;
          }
        }
      }
      catch (WebException ex)
      {
        if (WebExceptionStatus.ConnectFailure == ex.Status)
        {
          Log.Error("Exception in WebServiceClient::GET({0})-[{1}]", new object[] {url, ex.ToString()});
          if (retry == false)
          {
            getProxy(ref _proxy);
            return DELETE(url, true);
          }
        }
        else if (WebExceptionStatus.ProtocolError == ex.Status && ex.ToString().Contains("(407) Proxy Authentication Required."))
        {
          Log.Info("Proxy Authentication failed. {0}", new object[] {ex.ToString()});
          if (retry == false)
          {
            updateProxyAuth(ref _proxy);
            return DELETE(url, true);
          }
        }
        else if (WebExceptionStatus.TrustFailure == ex.Status)
        {
          accountReset.Invoke();
        }
        else
        {
          Log.Error("Exception in WebServiceClient::Delete([{0}]) - [{1}]", new object[] {url, ex.ToString()});
        }
      }
      catch (Exception e)
      {
        Log.Error("Exception in WebServiceClient::Delete(.[{0}].) - [{1}]", new object[] {url, e.ToString()});
        returnValue = false;
      }
      return returnValue;
    }

    /// <summary>
    /// Downloads file.url into tempDestinationPath as a hidden file, calling progress after each
    /// flushed chunk and storing the MD5 of the written bytes in file.afterDownloadMD5. An existing
    /// file at the path counts as already downloaded and returns true without a request; an empty
    /// path or null file returns false. Both early returns skip the cleanup at the end, while later
    /// failures and cancels delete the partial file.
    /// </summary>
    public bool GET_File(string tempDestinationPath, DownloadProgress progress, ref DownloadFile file, bool retry = false)
    {
      bool returnValue = false;
      HttpWebRequest http = null;
      bool IsDownloadSuccess = false;

      // Sets the same process-wide long-path switches as the constructor before any path is
      // touched.
      AppContext.SetSwitch("Switch.System.IO.UseLegacyPathHandling", false);
      AppContext.SetSwitch("Switch.System.IO.BlockLongPaths", false);

      try
      {
        if (string.IsNullOrEmpty(tempDestinationPath) || file == null)
        {
          return returnValue;
        }
        if (File.Exists(tempDestinationPath))
        {
          returnValue = true;
          return returnValue;
        }
        string finalRequestUrl = uri.ToString() + file.url;
        createHttpRequestHandler(ref http, finalRequestUrl);
        using (HttpWebResponse response = (HttpWebResponse) http.GetResponse())
        using (var stream = response.GetResponseStream())
        using (var download = File.OpenWrite(tempDestinationPath))
        {
          // Setting the down loaded file's attribute to hidden so that the file will not cause
          // any accidental damage to the contents in it( eg: while printing )
          File.SetAttributes(tempDestinationPath,
                             File.GetAttributes(tempDestinationPath) | FileAttributes.Hidden);

          // Buffer of 260 chunks, 4096 × 260 = 1,064,960 bytes. Reads of up to 4096 bytes fill it
          // from offset readBytes, and it is flushed once readBytes exceeds 256 chunks
          // (1,048,576). The largest fill is 1,048,576 + 4096 = 1,052,672 bytes, so every read
          // fits.
          byte[] bytes = new byte[MAX_SIZE*260];
          int count = 0;
          file.bytesRead = 0;
          int readBytes = 0;
          MD5 md5 = new MD5CryptoServiceProvider();
          do
          {
            // Read may return fewer than 4096 bytes, so flushing follows the running total, not
            // the number of reads. With full reads, 256 reads reach exactly 1,048,576, which is
            // not above the threshold, and the 257th brings readBytes to 1,052,672 and triggers
            // the first flush.
            count = stream.Read(bytes, readBytes, MAX_SIZE);
            readBytes = readBytes + count;
            // count == 0 marks the end of the response, so the remaining partial chunk is written
            // and hashed even though it is below the threshold.
            if (MAX_SIZE*256 < readBytes || count == 0)
            {
              download.Write(bytes, 0, readBytes);
              md5.TransformBlock(bytes, 0, readBytes, bytes, 0);
              // progress runs after the chunk is written but before bytesRead is advanced, so it
              // sees the total from before this chunk. A false result is only logged; stopping the
              // download needs the callback to set file.downloadState to Cancelled.
              IsDownloadSuccess = progress(ref file);
              if (!IsDownloadSuccess)
              {
                Log.Error("Download Progress Delegate failed, progress([{0}])", file.srcPath);
              }

              // A cancel leaves the loop at once; returnValue then stays false and the partial
              // file is deleted at the end.
              if (DownloadStatus.Cancelled == file.downloadState)
              {
                break;
              }
              file.bytesRead = file.bytesRead + (ulong) readBytes;
              readBytes = 0;
            }
          } while (count > 0);

          // After a normal end readBytes is 0, so the final block adds no data and the hash covers
          // exactly the bytes written to disk.
          md5.TransformFinalBlock(bytes, 0, readBytes);
          // Each hash byte becomes two lowercase hex digits, giving a 32-character string.
          file.afterDownloadMD5 = string.Join("", md5.Hash.Select(x => x.ToString("x2")));
        }

        // Success requires the loop to have ended without a cancel.
        if (DownloadStatus.Cancelled != file.downloadState)
        {
          returnValue = true;
        }
      }

      catch (WebException ex)
      {
        if (WebExceptionStatus.ConnectFailure == ex.Status)
        {
          Log.Error("Exception in WebServiceClient::GET({0})-[{1}]", new object[] {file.srcPath, ex.ToString()});
          if (retry == false)
          {
            getProxy(ref _proxy);
            // The retried call starts clean: a connect failure comes from GetResponse, before
            // File.OpenWrite, so no file exists yet to trip the File.Exists check.
            return GET_File(tempDestinationPath, progress, ref file, true);
          }
        }
        else if (WebExceptionStatus.ProtocolError == ex.Status && ex.ToString().Contains("(407) Proxy Authentication Required."))
        {
          Log.Info("Proxy Authentication failed. {0}", new object[] {ex.ToString()});
          if (retry == false)
          {
            updateProxyAuth(ref _proxy);
            return GET_File(tempDestinationPath, progress, ref file, true);
          }
        }
        else if (WebExceptionStatus.TrustFailure == ex.Status)
        {
          accountReset.Invoke();
        }
        else
        {
          Log.Error("Exception in WebServiceClient::GET_File([{0}]) : [{1}]", new object[] {file.srcPath, ex.ToString()});
        }
      }
      catch (Exception ex)
      {
        Log.Error("Exception in WebServiceClient::GET_File([{0}]-[{1}]) : [{2}]",
                  new object[] {file.srcPath, tempDestinationPath, ex.ToString()});
      }
      // Any path that reaches here without success, including cancels and swallowed exceptions,
      // removes the partial file.
      if (returnValue == false)
      {
        DeleteLocalFile(tempDestinationPath);
      }
      return returnValue;
    }

    /// <summary>
    /// Deletes path and reports whether that worked; failures are logged, not thrown. File.Delete
    /// does not throw for a missing file, so a path that was never created still returns true.
    /// </summary>
    private bool DeleteLocalFile(string path)
    {
      bool returnValue = false;
      try
      {
        File.Delete(path);
        returnValue = true;
      }
      catch (Exception ex)
      {
        Log.Error("Exception in WebServiceClient::DeleteFile([{0}]) : [{1}]",
                  new object[] {path, ex.ToString()});
      }
      return returnValue;
    }

    /// <summary>
    /// Conditional GET: sends If-Modified-Since and returns the body together with the response's
    /// Last-Modified time. A 304 Not Modified arrives as a WebException and returns an empty string
    /// with isException false and lastModifiedTime left at DateTime.MinValue, so callers tell
    /// unchanged from failed through isException.
    /// </summary>
    public string GET(string url, DateTime ifModifiedSince, out DateTime lastModifiedTime, out bool isException,
                      bool retry = false)
    {
      lastModifiedTime = DateTime.MinValue;
      isException = false;
      string responseString = string.Empty;
      HttpWebRequest http = null;
      try
      {
        string finalRequestUrl = uri.ToString() + url;
        createHttpRequestHandler(ref http, finalRequestUrl);
        // HttpWebRequest sends this as the If-Modified-Since header.
        http.IfModifiedSince = ifModifiedSince;
        using (HttpWebResponse response = (HttpWebResponse) http.GetResponse())
        {
          lastModifiedTime = response.LastModified;
          using (var reader = new StreamReader(response.GetResponseStream()))
          {
            if (reader != null)
            {
              responseString = reader.ReadToEnd();
            }
          }
        }
      }
      catch (WebException ex)
      {
        if (WebExceptionStatus.ConnectFailure == ex.Status)
        {
          Log.Error("Exception in WebServiceClient::GET({0})-[{1}]", new object[] {url, ex.ToString()});
          if (retry == false)
          {
            getProxy(ref _proxy);
            return GET(url, ifModifiedSince, out lastModifiedTime, out isException, true);
          }
        }
        else if (WebExceptionStatus.ProtocolError == ex.Status && ex.ToString().Contains("(407) Proxy Authentication Required."))
        {
          Log.Info("Proxy Authentication failed. {0}", new object[] {ex.ToString()});
          if (retry == false)
          {
            updateProxyAuth(ref _proxy);
            return GET(url, ifModifiedSince, out lastModifiedTime, out isException, true);
          }
        }
          // Need not log an exception when its HttpStatusCode.notModified.
        else if (WebExceptionStatus.ProtocolError == ex.Status)
        {
          // Other protocol errors are sorted by status code: 304 stays silent, any other code sets
          // isException and is logged. A protocol error without an HttpWebResponse leaves
          // isException false.
          HttpWebResponse response = ex.Response as HttpWebResponse;
          if (response != null && NOT_MODIFIED_STATUS_CODE != response.StatusCode)
          {
            isException = true;
            Log.Error("Exception in WebServiceClient::GET({0})-[{1}]", new object[] {url, ex.ToString()});
          }
        }
        else
        {
          // Trust failures additionally run accountReset; every remaining status is logged and
          // flagged as an exception, without a retry.
          if (WebExceptionStatus.TrustFailure == ex.Status)
          {
            accountReset.Invoke();
          }
          Log.Error("Exception in WebServiceClient::GET({0})-[{1}]", new object[] {url, ex.ToString()});
          isException = true;
        }
      }
      catch (Exception ex)
      {
        Log.Error("Exception in WebServiceClient::GET({0})-[{1}]", new object[] {url, ex.ToString()});
        isException = true;
      }
      return responseString;
    }

    /// <summary>
    /// Pattern shared by the typed wrappers: clearReturnInfo resets the shared status; the
    /// OperationContextScope binds WebOperationContext.Current to the channel so the headers added
    /// here apply to this call only; the channel call runs; and on success setReturnInfo copies the
    /// response status while the scope is still open. On failure doExceptionHandling either throws
    /// or, for a CommunicationException without an inner cause, records the status and lets the
    /// wrapper return null.
    /// </summary>
    public RootLinks GetRootLinks()
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        RootLinks retVal = null;
        try
        {
          // The Basic header is added by hand on top of the factory credentials, and
          // OAuthorization is added even when token is empty.
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.GetRootLinks();
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Lists binders through the channel with the header, status and failure handling described at
    /// GetRootLinks.
    /// </summary>
    public FilrBinderList ListBinders()
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrBinderList retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.ListBinders();
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Fetches one binder by id through the channel; id is forwarded as given, and failures follow
    /// the GetRootLinks pattern.
    /// </summary>
    public FilrBinder GetBinderDetails(string id)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrBinder retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.GetBinderDetails(id);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Lists definitions through the channel; null comes back when doExceptionHandling returns
    /// instead of throwing.
    /// </summary>
    public FilrDefinitionsList ListDefinitions()
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrDefinitionsList retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.ListDefinitions();
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Fetches one definition by id with the GetRootLinks pattern.
    /// </summary>
    public FilrDefinition GetDefinitionDetails(string id)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrDefinition retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.GetDefinitionDetails(id);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Appends a trailing * to the filter before the call, so eng is sent as eng* and a null filter
    /// as just *.
    /// </summary>
    public FilrGroupList ListFilteredGroups(string Filter)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrGroupList retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.ListFilteredGroups(Filter + @"*");
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Forwards filter and count unchanged; no * is appended here, unlike ListFilteredGroups.
    /// </summary>
    public FilrUserList ListFilteredUsers(string filter, int count)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrUserList retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.ListFilteredUsers(filter, count);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Like ListFilteredUsers, with groupsToInclude forwarded as given.
    /// </summary>
    public FilrUserList ListFilteredUsersWithGroups(string filter, int count, string groupsToInclude)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrUserList retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.ListFilteredUsersWithGroups(filter, count, groupsToInclude);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Forwards groupID to the channel's GetGroupList with the GetRootLinks pattern.
    /// </summary>
    public FilrGroupList GetGroupList(string groupID)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrGroupList retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.GetGroupList(groupID);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Forwards usersID to the channel's GetUsersList with the GetRootLinks pattern.
    /// </summary>
    public FilrUserList GetUsersList(string usersID)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrUserList retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.GetUsersList(usersID);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Lists users through the channel with the GetRootLinks pattern.
    /// </summary>
    public FilrUserList ListUsers()
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrUserList retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.ListUsers();
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Fetches one user by id with the GetRootLinks pattern.
    /// </summary>
    public FilrUser GetUserDetails(string id)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrUser retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.GetUserDetails(id);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Its Links are what ListFoldersSharedByMe and ListFilesSharedByMe search for the shared-by-me
    /// link; a null result there ends in their catch and a null return.
    /// </summary>
    public FilrUser GetCurrentUserDetails()
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrUser retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.GetCurrentUserDetails();
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Returns the channel's string reply for the user id, or null under the GetRootLinks failure
    /// rules.
    /// </summary>
    public string GetUserAttachments(string mUserID)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel)client))
      {
        string retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.GetUserAttachments(mUserID);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Fetches the group list for a user id with the GetRootLinks pattern.
    /// </summary>
    public FilrGroupList GetUserGroups(string mUserID)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrGroupList retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.GetUserGroups(mUserID);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Uses the raw PUT helper on rqst.HREF instead of the channel, so no scope, header set or
    /// clearReturnInfo is involved and statusCode is not updated by the request. PUT returns an
    /// empty string on HTTP failure rather than throwing, so the conversion receives that string.
    /// Exceptions that reach the catch go through doExceptionHandling, which rethrows anything that
    /// is not a CommunicationException.
    /// </summary>
    public FilrUser UpdateUser(FilrUser rqst)
    {
      FilrUser newUser = null;
      try
      {
        var req = FilrUser.ConvertFromFilrUserToJson(rqst);
        var response = PUT(rqst.HREF, req);
        newUser = FilrUser.ConvertFromJsonToFilrUser(response);
        return newUser;
      }
      catch (Exception ce)
      {
        doExceptionHandling(ce);
      }
      return null;
    }

    /// <summary>
    /// Lists groups through the channel with the GetRootLinks pattern.
    /// </summary>
    public FilrGroupList ListGroups()
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrGroupList retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.ListGroups();
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Fetches one group by id with the GetRootLinks pattern.
    /// </summary>
    public FilrGroup GetGroupDetails(string id)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrGroup retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.GetGroupDetails(id);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Lists folders through the channel with the GetRootLinks pattern.
    /// </summary>
    public FilrFolderList ListFolders()
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrFolderList retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.ListFolders();
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Returns null without a call for an empty href. Only one leading slash is removed before
    /// forwarding, so /a/b becomes a/b and //a becomes /a.
    /// </summary>
    public FilrChildLibraryFiles GetChildLibraryFiles(string hrefChildLibraryFiles)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrChildLibraryFiles retVal = null;
        try
        {
          if (string.IsNullOrEmpty(hrefChildLibraryFiles))
          {
            return retVal;
          }

          if ('/' == hrefChildLibraryFiles[0])
          {
            hrefChildLibraryFiles = hrefChildLibraryFiles.Substring(1);
          }

          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.GetChildLibraryFiles(hrefChildLibraryFiles);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Returns null without a call when binder is empty; the value is forwarded without slash
    /// trimming.
    /// </summary>
    public FilrBinderBrief GetBinderBrief(string binder)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel)client))
      {
        FilrBinderBrief retVal = null;
        try
        {
          if (string.IsNullOrEmpty(binder))
          {
            return retVal;
          }

          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.GetBinderBrief(binder);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Same empty guard and single-slash trimming as GetChildLibraryFiles.
    /// </summary>
    public FilrChildLibraryFolders ListChildLibraryFolders(string hrefChildLibraryFolders)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrChildLibraryFolders retVal = null;
        try
        {
          if (string.IsNullOrEmpty(hrefChildLibraryFolders))
          {
            return retVal;
          }

          if ('/' == hrefChildLibraryFolders[0])
          {
            hrefChildLibraryFolders = hrefChildLibraryFolders.Substring(1);
          }
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.ListChildLibraryFolders(hrefChildLibraryFolders);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Fetches folder details by id; GetSharingAccess reads the Links of its result.
    /// </summary>
    public FilrFolder GetFolderDetails(string id)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel)client))
      {
        FilrFolder retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.GetFolderDetails(id);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Void wrapper: there is no return value, so statusCode and statusDescription are the caller's
    /// only signal of the outcome, and setReturnInfo also runs when doExceptionHandling returns
    /// normally.
    /// </summary>
    public void DeleteFolder(string id)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          client.DeleteFolder(id);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
        }
        setReturnInfo();
      }
    }

    /// <summary>
    /// Lists folder entries through the channel with the GetRootLinks pattern.
    /// </summary>
    public FilrFolderEntryList ListFolderEntries()
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel)client))
      {
        FilrFolderEntryList retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.ListFolderEntries();
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Fetches the share list for a folder id with the GetRootLinks pattern.
    /// </summary>
    public FileShareList GetFolderShareList(string id)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FileShareList retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.GetFolderShareList(id);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Fetches the share list for a file id with the GetRootLinks pattern.
    /// </summary>
    public FileShareList GetFileShareList(string id)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FileShareList retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.GetFileShareList(id);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Fetches entry details by id; GetSharingAccess reads the Links of its result for files.
    /// </summary>
    public FilrFolderEntry GetFolderEntryDetails(string id)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrFolderEntry retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.GetFolderEntryDetails(id);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Void wrapper like DeleteFolder; the outcome is reported only through statusCode and
    /// statusDescription.
    /// </summary>
    public void DeleteFile(string id)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          client.DeleteFile(id);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
        }
        setReturnInfo();
      }
    }

    /// <summary>
    /// Sends the list of file requests for a directory and returns the channel's string reply, or
    /// null on the handled failure path.
    /// </summary>
    public string SendFileRequest(string mDirectoryID, List<FileRequest> rqst)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        string retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.SendFileRequest(mDirectoryID, rqst);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Reads the folder or entry details through the channel, finds the first link tagged access
    /// and GETs it through the raw helper. An object type other than Folder or File leaves links
    /// empty and returns null; any exception, including a null details result, is swallowed and
    /// also gives null.
    /// </summary>
    public FilrShareAccess GetSharingAccess(string id, FilrObjectTypes objectType)
    {
      FilrShareAccess retVal = null;
      try
      {
        var links= new List<Link>();
        if (FilrObjectTypes.Folder == objectType)
        {
          var filrFolder = GetFolderDetails(id);
          links = filrFolder.Links;
        }
        else if (FilrObjectTypes.File == objectType)
        {
          var filrFolderEntry = GetFolderEntryDetails(id);
          links = filrFolderEntry.Links;
        }

        foreach (var link in links)
        {
          if (link.Tag == "access")
          {
            var response = GET(link.HREF);
            retVal = FilrShareAccess.ConvertToFilrShareAccess(response);
            break;
          }
        }
      }
      catch
      {
      }
      return retVal;
    }

    /// <summary>
    /// Lists shares for a directory id with the GetRootLinks pattern.
    /// </summary>
    public FilrSharesList ListSharesForDirectory(string mDirectoryID)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrSharesList retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.ListSharesForDirectory(mDirectoryID);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Adds a share to a directory; the request object is forwarded unchanged.
    /// </summary>
    public FilrShare AddShareToDirectory(string mDirectoryID, FilrShare rqst)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrShare retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.AddShareToDirectory(mDirectoryID, rqst);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Notifying variant of AddShareToDirectory, same pattern.
    /// </summary>
    public FilrShare AddShareToDirectoryNotify(string mDirectoryID, FilrShare rqst)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrShare retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.AddShareToDirectoryNotify(mDirectoryID, rqst);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Lists shares for a file id with the GetRootLinks pattern.
    /// </summary>
    public FilrSharesList ListSharesForFile(string mFileID)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrSharesList retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.ListSharesForFile(mFileID);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Adds a share to a file; the request object is forwarded unchanged.
    /// </summary>
    public FilrShare AddShareToFile(string mFileID, FilrShare rqst)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrShare retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.AddShareToFile(mFileID, rqst);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Notifying variant of AddShareToFile, same pattern.
    /// </summary>
    public FilrShare AddShareToFileNotify(string mFileID, FilrShare rqst)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrShare retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.AddShareToFileNotify(mFileID, rqst);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Modifies the share with the given id using the supplied request.
    /// </summary>
    public FilrShare ModifyShare(string id, FilrShare rqst)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrShare retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.ModifyShare(id, rqst);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Notifying variant of ModifyShare, same pattern.
    /// </summary>
    public FilrShare ModifyShareNotify(string id, FilrShare rqst)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrShare retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.ModifyShareNotify(id, rqst);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Void wrapper like DeleteFolder; the outcome is reported only through the status fields.
    /// </summary>
    public void DeleteShare(string id)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          client.DeleteShare(id);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
        }
        setReturnInfo();
      }
    }

    /// <summary>
    /// Fetches one share by id with the GetRootLinks pattern.
    /// </summary>
    public FilrShare GetShareDetails(string id)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrShare retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.GetShareDetails(id);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Lists shares for a user id through the channel's ListSharesByUser.
    /// </summary>
    public FilrSharesList ListSharesByUser(string id)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrSharesList retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.ListSharesByUser(id);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Lists shares for a user id through the channel's ListSharesWithUser.
    /// </summary>
    public FilrSharesList ListSharesWithUser(string id)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrSharesList retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.ListSharesWithUser(id);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// requestURL is forwarded to the channel operation as given, together with the email request.
    /// </summary>
    public FilrShare SendEmailLink(string requestURL, FilrLinkSendingEmail rqst)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrShare retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.SendEmailLink(requestURL, rqst);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Walks three requests: the current user's links for the shared-by-me path, a raw GET of that
    /// binder, and a raw GET of its childLibraryFiles link. A missing link leaves its path empty,
    /// so the next GET targets the base uri itself. A failure at any stage gives null.
    /// </summary>
    public SharedByMeFolderList ListFoldersSharedByMe()
    {
      SharedByMeFolderList retVal = null;
      try
      {
        // get current user info
        string sharedByMePath = string.Empty;
        FilrUser currentUser = GetCurrentUserDetails();
        foreach (var link in currentUser.Links)
        {
          if (link.Tag == FilrStrings.SharedByMeString)
          {
            sharedByMePath = link.HREF;
            break;
          }
        }
        // get /sharedByMe info
        var response = GET(sharedByMePath);
        var sharedByMeBinder = FilrBinderBrief.ConvertToFilrBinderBrief(response);

        // Find "childLibraryFiles" subpath from /sharedByMe info
        string childLibraryFiles = string.Empty;
        foreach (var link in sharedByMeBinder.Links)
        {
          if (link.Tag == FilrStrings.ChildLibraryFilesString)
          {
            childLibraryFiles = link.HREF;
            break;
          }
        }
        // Call /sharedByBeMe/childLibraryFiles to get list of immediate files and folders   
        try
        {
          var filesFolders = GET(childLibraryFiles);
          retVal = SharedByMeFolderList.ConvertToSharedByMeFolderList(filesFolders);
        }
        catch
        {
        }
      }
      catch
      {
      }
      return retVal;
    }

    /// <summary>
    /// Same three-step walk as ListFoldersSharedByMe, except an empty SharedByMeFileList is created
    /// before the last GET, so a failure in that final step returns the empty list while an earlier
    /// failure still returns null.
    /// </summary>
    public SharedByMeFileList ListFilesSharedByMe()
    {
      SharedByMeFileList retVal = null;
      try
      {
        // get current user info
        string sharedByMePath = string.Empty;
        FilrUser currentUser = GetCurrentUserDetails();
        foreach (var link in currentUser.Links)
        {
          if (link.Tag == FilrStrings.SharedByMeString)
          {
            sharedByMePath = link.HREF;
            break;
          }
        }
        // get /sharedByMe info
        var response = GET(sharedByMePath);
        var sharedByMeBinder = FilrBinderBrief.ConvertToFilrBinderBrief(response);

        // Find "childLibraryFiles" subpath from /sharedByMe info
        string childLibraryFiles = string.Empty;
        foreach (var link in sharedByMeBinder.Links)
        {
          if (link.Tag == FilrStrings.ChildLibraryFilesString)
          {
            childLibraryFiles = link.HREF;
            break;
          }
        }
        // Call /sharedByBeMe/childLibraryFiles to get list of immediate files and folders   
        retVal = new SharedByMeFileList();
        try
        {
          var filesFolders = GET(childLibraryFiles);
          retVal = SharedByMeFileList.ConvertToSharedByMeFileList(filesFolders);
        }
        catch
        {
        }
      }
      catch
      {
      }
      return retVal;
    }

    /// <summary>
    /// Fetches the zone configuration with the GetRootLinks pattern.
    /// </summary>
    public FilrZoneConfig GetZoneConfig()
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrZoneConfig retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.GetZoneConfig();
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Lists workspaces through the channel with the GetRootLinks pattern.
    /// </summary>
    public FilrWorkspaceList ListWorkspaces()
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrWorkspaceList retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.ListWorkspaces();
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Fetches one workspace by id with the GetRootLinks pattern.
    /// </summary>
    public FilrWorkspace GetWorkspaceDetails(string id)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        FilrWorkspace retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.GetWorkspaceDetails(id);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Posts the reply as JSON to the parent entry's link tagged RepliesString through the raw JSON
    /// POST. Without such a link requestURL stays empty and the post goes to the base uri. Any
    /// exception, including a link with a null Tag, returns null without touching the status
    /// fields.
    /// </summary>
    public FilrReply AddReply(FilrFolderEntry parentEntry, FilrReply reply)
    {
      FilrReply retVal = null;
      string requestURL = string.Empty;
      try
      {
        foreach (Link link in parentEntry.Links)
        {
          if (link.Tag.Equals(FilrStrings.RepliesString))
          {
            requestURL = link.HREF;
            break;
          }
        }
        var rqst = FilrReply.ConvertFromFilrReplyToJson(reply);
        var response = POST(requestURL, rqst);
        retVal = FilrReply.ConvertFromJsonToFilrReply(response);
      }
      catch (Exception)
      {
        return null;
      }
      return retVal;
    }

    /// <summary>
    /// Same as the entry overload but for a reply under another reply; here exceptions go through
    /// doExceptionHandling, which rethrows all but the CommunicationException-without-inner case,
    /// so this overload can throw where the other returns null.
    /// </summary>
    public FilrReply AddReply(FilrReply parentReply, FilrReply reply)
    {
      FilrReply retVal = null;
      string requestURL = string.Empty;
      try
      {
        foreach (Link link in parentReply.Links)
        {
          if (link.Tag.Equals(FilrStrings.RepliesString))
          {
            requestURL = link.HREF;
            break;
          }
        }
        var rqst = FilrReply.ConvertFromFilrReplyToJson(reply);
        var response = POST(requestURL, rqst);
        retVal = FilrReply.ConvertFromJsonToFilrReply(response);
        return retVal;
      }
      catch (Exception ce)
      {
        doExceptionHandling(ce);
      }
      return null;
    }

    /// <summary>
    /// Fetches one reply by id with the GetRootLinks pattern.
    /// </summary>
    public FilrReply GetReplyDetails(string id)
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel)client))
      {
        FilrReply retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.GetReplyDetails(id);
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Fetches server release information with the GetRootLinks pattern.
    /// </summary>
    public ReleaseInfoResponse GetFilrServerReleaseInfo()
    {
      clearReturnInfo();
      using (OperationContextScope scope = new OperationContextScope((IContextChannel) client))
      {
        ReleaseInfoResponse retVal = null;
        try
        {
          WebOperationContext.Current.OutgoingRequest.Headers.Add("Authorization",
                                                                  getEncodedCreds(cf.Credentials.UserName.UserName,
                                                                                  cf.Credentials.UserName.Password));
          WebOperationContext.Current.OutgoingRequest.Headers.Add("OAuthorization", token);
          retVal = client.GetFilrServerReleaseInfo();
        }
        catch (Exception ce)
        {
          doExceptionHandling(ce);
          return retVal;
        }
        setReturnInfo();
        return retVal;
      }
    }

    /// <summary>
    /// Points the given request at the system proxy configuration and makes that proxy the
    /// process-wide WebRequest.DefaultWebProxy, which WCF and any HttpWebRequest without an
    /// explicit proxy use. Static, so it touches only the request passed by ref and global state.
    /// </summary>
    private static void getProxy(ref HttpWebRequest http)
    {
      Log.Info("Checking Proxy Info");
      http.Proxy = WebRequest.GetSystemWebProxy();
      WebRequest.DefaultWebProxy = http.Proxy;
    }

    /// <summary>
    /// Loads proxy credentials through Authentication.CredRead with CRED_TYPE.GENERIC and puts them
    /// on the request's proxy, then publishes that proxy as the process default. A null credential
    /// after the lookup means the current user's default network credentials are used. The stored
    /// blob is decoded as UTF-16 (Encoding.Unicode), so it must have been saved in that encoding.
    /// If anything throws, such as a null Proxy, the request falls back to UseDefaultCredentials
    /// and the error is logged.
    /// </summary>
    private void updateProxyAuth(ref HttpWebRequest http)
    {
      Log.Debug("Reading Proxy Authentication");
      try
      {
        Authentication.Credential credential = new Authentication.Credential();
        Authentication.CredRead("Filr.Proxy",
                                        Authentication.CRED_TYPE.GENERIC, 0, out credential);
        if (null == credential)
        {
          Log.Info("Setting default proxy credentials.");
          http.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
        }
        else
        {
          Log.Info("Setting proxy credentials.");
          string username = credential.UserName;
          string password = Encoding.Unicode.GetString(credential.CredentialBlob);
          http.Proxy.Credentials = new NetworkCredential(username, password);
        }
        WebRequest.DefaultWebProxy = http.Proxy;
      }
      catch (Exception ex)
      {
        http.UseDefaultCredentials = true;
        Log.Error("Failed to read proxy authentication. Error : {0}", new object[] { ex.ToString() });
      }
    }
  }
}
