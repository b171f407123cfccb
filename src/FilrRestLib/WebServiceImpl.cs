using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Security;
using System.ServiceModel.Web;
using FilrLib;

namespace FilrRestLib
{
    /// <summary>
    /// Defines the Filr REST API interface.
    /// </summary>
    [ServiceContract(Namespace = "")]
    public interface IWebServiceImpl
    {
        //<p>Returns hrefs to collections and elements in the Filr REST API.</p> 
        //<p>Example: http://example.com:8080/onefilr/rest<p> 
        //      @return ::FilrLib.RootLinks                
        [WebGet(UriTemplate = "/", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        [OperationContract]
        RootLinks GetRootLinks();

        /// @brief CLASS::ReleaseInfoResponse version and Date info about the Filr server.
        /// <p>
        /// HTTP GET - /release_info
        /// <ul><li><b>ReleaseDate</b> Date the Filr Server was released.</li>
        /// <li><b>FilrVersion</b> Current version of Filr Server.</li>
        /// <li><b>WebLink</b> Link to the Filr Products webpage.</li></ul>
        /// </p>
        /// @return ::FilrLib.ReleaseInfoResponse
        [OperationContract]
        [WebGet(UriTemplate = "/release_info", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        ReleaseInfoResponse GetFilrServerReleaseInfo();

        //<p>List the top-level definitions which are always available.</p> 
        //<p>HTTP GET - /definitions</p> 
        //<p>Example: http://example.com:8080/onefilr/rest/definitions</p> 
        //      @return ::FilrLib.FilrDefinitionsList

        [OperationContract]
        [WebGet(UriTemplate = "/definitions", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        FilrDefinitionsList ListDefinitions();

        //<p>Fetch a definition identified by the given ID.</p> 
        //<p>HTTP GET - /definitions/{mDefinitionID}</p> 
        //<p>Example: http://example.com:8080/onefilr/rest/definitions/{mDefinitionID}</p> 
        //      @return ::FilrLib.FilrDefinition
        [WebGet(UriTemplate = "/definitions/{mDefinitionID}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        [OperationContract]
        FilrLib.FilrDefinition GetDefinitionDetails(string mDefinitionID);

        //<p>List binders visible to the current user.</p> 
        //<p>HTTP GET - /binders</p> 
        //<p>Example: http://example.com:8080/onefilr/rest/binders</p> 
        //      @return ::FilrLib.FilrBinderList
        [WebGet(UriTemplate = "/binders", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        [OperationContract]
        FilrBinderList ListBinders();


        //<p>Fetch a binder identified by the given ID.</p> 
        //<p>HTTP GET - /binders/{mBinderID}</p> 
        //<p>Example: http://example.com:8080/onefilr/rest/binders/{mBinderID}</p> 
        //      @return ::FilrLib.FilrBinder
        [OperationContract]
        [WebGet(UriTemplate = "/binders/{mBinderID}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        FilrBinder GetBinderDetails(string mBinderID);

        //<p>List Workspaces visible to the current user.</p> 
        //<p>HTTP GET - /workspaces</p> 
        //<p>Example: http://example.com:8080/onefilr/rest/workspaces<p> 
        //      @return ::FilrLib.FilrWorkspaceList
        [WebGet(UriTemplate = "/workspaces", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        [OperationContract]
        FilrWorkspaceList ListWorkspaces();

        /// <summary>
        /// Fetches a specific workspace identified by the provided string.
        /// </summary>
        /// <param name="mWorkspaceID">Unique Filr provided identifier.</param>
        /// <returns>::FilrLib.FilrWorkspace</returns>
        [OperationContract]
        [WebGet(UriTemplate = "/workspaces/{mWorkspaceID}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        FilrWorkspace GetWorkspaceDetails(string mWorkspaceID);

        //<p>Fetch the User object for the current user.</p> 
        //<p>HTTP GET - /self</p> 
        //<p>Example: http://example.com:8080/onefilr/rest/self<p> 
        //      @return ::FilrLib.FilrUser
        [WebGet(UriTemplate = "/self", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        [OperationContract]
        FilrUser GetCurrentUserDetails();

        //<p>List Users known to Filr. This is limited to the logged in user's zone.</p> 
        //<p>HTTP GET - /users</p> 
        //<p>Example: http://example.com:8080/onefilr/rest/users<p> 
        //      @return ::FilrLib.FilrUserList
        [OperationContract]
        [WebGet(UriTemplate = "/users", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        FilrUserList ListUsers();

        //<p>Fetch a user identified by the provided ID</p>
        //<p>HTTP GET - /users/{mUserID}</p> 
        //<p>Example: http://example.com:8080/onefilr/rest/users/mUserID</p> 
        //      @param mUserID - unique ID of the user provided by the Filr system
        //      @return ::FilrLib.FilrUser
        [WebGet(UriTemplate = "/users/{mUserID}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        [OperationContract]
        FilrUser GetUserDetails(string mUserID);

        //<p>Lists attachments for the user</p>
        //<p>HTTP GET - /users/{mUserID}/attachments</p> 
        //<p>Example: http://example.com:8080/onefilr/rest/users/{mUserID}/attachments</p> 
        //      @param mUserID - unique ID of the user provided by the Filr system
        //      @return the raw response as a string
        [OperationContract]
        [WebGet(UriTemplate = "/users/{mUserID}/attachments", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        string GetUserAttachments(string mUserID);

        //<p>returns groups to which this user belongs</p>
        //<p>HTTP GET - /users/{mUserID}/groups</p> 
        //<p>Example: http://example.com:8080/onefilr/rest/users/{mUserID}/groups</p> 
        //      @param mUserID - unique ID of the user provided by the Filr system
        //      @return ::FilrLib.FilrGroupList
        [OperationContract]
        [WebGet(UriTemplate = "/users/{mUserID}/groups", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        FilrGroupList GetUserGroups(string mUserID);
        //<p>List Groups known to Filr. This is limited to the logged in user's zone.</p> 
        //<p>HTTP GET - /groups</p> 
        //<p>Example: http://example.com:8080/onefilr/rest/groups<p> 
        //      @return ::FilrLib.FilrGroupList
        [WebGet(UriTemplate = "/groups", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        [OperationContract]
        FilrGroupList ListGroups();

        
        //<p>Fetches a group by the given ID</p>
        //<p>HTTP GET - /groups/{mGroupID}</p> 
        //<p>Example: http://example.com:8080/onefilr/rest/groups/{mGroupID}</p> 
        //      @param mGroupID - unique group ID
        //      @return ::FilrLib.FilrGroup
        [WebGet(UriTemplate = "/groups/{mGroupID}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        [OperationContract]
        FilrGroup GetGroupDetails(string mGroupID);
        

        //<p>Parameterized to allow filtering on the server</p>
        //<p>HTTP GET - /users?keyword={filterString}&first=0&count={count}</p> 
        //<p>{filterString} equal any string to be used for filtering</p>
        // Example: http://example.com:8080/onefilr/rest/users?keyword={filterString}&first=0&count={count}
        //      @return ::FilrLib.FilrUserList
        [WebGet(UriTemplate = "/users?keyword={filterString}&first=0&count={count}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        [OperationContract]
        FilrUserList ListFilteredUsers(string filterString, int count);

        /// <summary>
        /// The first=0 part is a literal in the template, so every call asks for the first page
        /// only, and count sets how many entries that page may hold. The groupsToInclude string is
        /// placed as-is into the included_groups query value. The result is read as a FilrUserList
        /// even though the route is /principals.
        /// </summary>
        [WebGet(UriTemplate = "/principals?keyword={filterString}&included_groups={groupsToInclude}&first=0&count={count}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        [OperationContract]
        FilrUserList ListFilteredUsersWithGroups(string filterString, int count, string groupsToInclude );
        /// <summary>
        /// Both first=0 and count=5 are literals, so at most five groups starting from the first
        /// are ever requested. The filter is applied through name, not keyword as in the user
        /// searches.
        /// </summary>
        [WebGet(UriTemplate = "/groups?name={filterString}&first=0&count=5", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        [OperationContract]
        FilrGroupList ListFilteredGroups(string filterString);

        /// <summary>
        /// A single id string is sent as the id query value, yet the result is read as a list, not
        /// a single FilrGroup as in GetGroupDetails.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/groups?id={groupID}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        FilrGroupList GetGroupList(string groupID);

        /// <summary>
        /// A single id string is sent as the id query value, and the result is read as a
        /// FilrUserList instead of a single FilrUser.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/users?id={usersID}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        FilrUserList GetUsersList(string usersID);

        //<p>List folders visible to the current user</p> 
        //<p>HTTP GET - /folders</p> 
        //<p>Example: http://example.com:8080/onefilr/rest/folders</p> 
        //      @return ::FilrLib.FilrFolderList
        [OperationContract]
        [WebGet(UriTemplate = "/folders", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        FilrFolderList ListFolders();

        //<p>Fetch a folder identified by the given ID</p> 
        //<p>HTTP GET - /folders/{id}</p> 
        //<p>Example: http://example.com:8080/onefilr/rest/folders/{mFolderID}</p> 
        //@param mFolderID - unique Filr identifier for this folder
        //      @return ::FilrLib.FilrFolder
        [WebGet(UriTemplate = "/folders/{mFolderID}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        [OperationContract]
        FilrFolder GetFolderDetails(string mFolderID);

        //<p>Fetch shares of a folder</p> 
        //<p>HTTP GET - /folders/{mFolderID}/shares</p> 
        //<p>Example: http://example.com:8080/onefilr/rest/folders/{mFolderID}/shares</p> 
        //@param mFolderID - unique Filr identifier for this folder
        //      @return ::FilrLib.FileShareList
        [WebGet(UriTemplate = "/folders/{mFolderID}/shares", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        [OperationContract]
        FileShareList GetFolderShareList(string mFolderID);

        //<p>Delete a folder</p> 
        //<p>HTTP DELETE - /folders/{mFolderID}<p> 
        //<p>Example: http://example.com:8080/onefilr/rest/folders/{mFolderID}</p> 
        //      @param mFolderID - unique Filr identifier for this folder
        [OperationContract]
        [WebInvoke(UriTemplate = "/folders/{mFolderID}", Method = "DELETE", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        void DeleteFolder(string mFolderID);

        //<p>Collection of child library folders</p> 
        //<p>HTTP GET - mChildLibraryFoldersHref<p> 
        //      @param mChildLibraryFoldersHref - href of the child library folders collection
        //      @return ::FilrLib.FilrChildLibraryFolders
        [OperationContract]
        [WebGet(UriTemplate = "{mChildLibraryFoldersHref}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        FilrChildLibraryFolders ListChildLibraryFolders(string mChildLibraryFoldersHref);
        //<p>Fetch a binder for the current user.</p> 
        //<p>HTTP GET - /self/{binder}</p> 
        //<p>binder - ( root | personal_workspace | profile | default_user_workspace | shares ) The binder for which to fetch the details.</p>
        [OperationContract]
        [WebGet(UriTemplate = "/self/{binder}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        FilrBinderBrief GetBinderBrief(string binder);

        //<p>HTTP GET - /replies/{id}</p> 
        //<p>Example: http://example.com:8080/onefilr/rest/replies/{id}</p> 
        //      @return ::FilrLib.FilrReply
        [WebGet(UriTemplate = "/replies/{id}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        [OperationContract]
        FilrReply GetReplyDetails(string id);

        //<p>List folder entries visible to the current user.</p> 
        //<p>HTTP GET - /folder_entries</p> 
        //<p>Example: http://example.com:8080/onefilr/rest/folder_entries</p> 
        //      @return ::FilrLib.FilrFolderEntryList
        [OperationContract]
        [WebGet(UriTemplate = "/folder_entries", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        FilrFolderEntryList ListFolderEntries();

        //<p>Fetch a folder entry object with id mFolderEntryID</p>
        //<p>HTTP GET - /folder_entries/{mFolderEntryID}</p> 
        //<p>Example: http://example.com:8080/onefilr/rest/folder_entries/{mFolderEntryID}</p> 
        //      @return ::FilrLib.FilrFolderEntry
        [WebGet(UriTemplate = "/folder_entries/{mFolderEntryID}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        [OperationContract]
        FilrFolderEntry GetFolderEntryDetails(string mFolderEntryID);

        //<p>Fetch shares of a folder entry</p>
        //<p>HTTP GET - /folder_entries/{mFolderEntryID}/shares</p> 
        //<p>Example: http://example.com:8080/onefilr/rest/folder_entries/{mFolderEntryID}/shares</p> 
        //      @return ::FilrLib.FileShareList
        [WebGet(UriTemplate = "/folder_entries/{mFolderEntryID}/shares", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        [OperationContract]
        FileShareList GetFileShareList(string mFolderEntryID);

        //<p>Delete a file</p> 
        //<p>HTTP DELETE - /folder_entries/{mFileID}</p> 
        //<p>Example: http://example.com:8080/onefilr/rest/folder_entries/{mFileID}</p> 
        //      @param mFileID - unique Filr identifier for this file
        [OperationContract]
        [WebInvoke(UriTemplate = "/folder_entries/{mFileID}", Method = "DELETE", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        void DeleteFile(string mFileID);
        //<p>Collection of child library files</p>
        //<p>HTTP GET - mHrefChildLibraryFiles</p>
        [OperationContract]
        [WebGet(UriTemplate = "{mHrefChildLibraryFiles}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        FilrChildLibraryFiles GetChildLibraryFiles(string mHrefChildLibraryFiles);
        //Get a list of Shares based on Directory ID
        [WebGet(UriTemplate = "/folders/{mDirectoryID}/shares", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        [OperationContract]
        FilrSharesList ListSharesForDirectory(string mDirectoryID);

        /// <summary>
        /// Only mDirectoryID appears in the template, so rqst is taken as the whole request body
        /// and serialized as JSON. With the default bare body style, WCF accepts just one body
        /// parameter, so adding a second non-URI parameter here would also mean changing the body
        /// style. This variant sends no notify query parameter at all.
        /// </summary>
        [WebInvoke(UriTemplate = "/folders/{mDirectoryID}/shares", Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        [OperationContract]
        FilrShare AddShareToDirectory(string mDirectoryID, FilrShare rqst);

        /// <summary>
        /// This is the same POST as AddShareToDirectory except for the literal query notify=true,
        /// which is always sent. Callers choose notification by picking this method, not by passing
        /// a flag.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/folders/{mDirectoryID}/shares?notify=true", Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        FilrShare AddShareToDirectoryNotify(string mDirectoryID, FilrShare rqst);

        //Get a list of Shares based on File ID
        [WebGet(UriTemplate = "/folder_entries/{mFileID}/shares", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        [OperationContract]
        FilrSharesList ListSharesForFile(string mFileID);

        /// <summary>
        /// The body works as in AddShareToDirectory: rqst is the only non-URI parameter, so it
        /// becomes the whole JSON body. No notify parameter is sent.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/folder_entries/{mFileID}/shares", Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        FilrShare AddShareToFile(string mFileID, FilrShare rqst);

        /// <summary>
        /// This is identical to AddShareToFile plus the literal notify=true query. Keep the two
        /// templates in step if the path ever changes.
        /// </summary>
        [WebInvoke(UriTemplate = "/folder_entries/{mFileID}/shares?notify=true", Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        [OperationContract]
        FilrShare AddShareToFileNotify(string mFileID, FilrShare rqst);
        /// <summary>
        /// A share is modified with POST to its own URI, not with PUT. The full FilrShare in rqst
        /// is the body.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/shares/{mShareID}", Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        FilrShare ModifyShare(string mShareID, FilrShare rqst);
        /// <summary>
        /// This is the same as ModifyShare but always adds the literal notify=true query.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/shares/{mShareID}?notify=true", Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        FilrShare ModifyShareNotify(string mShareID, FilrShare rqst);
        /// <summary>
        /// This uses the same URI as ModifyShare and GetShareDetails. Only the HTTP method tells
        /// them apart, so the Method values must not be changed independently.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/shares/{mShareID}", Method = "DELETE", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        void DeleteShare(string mShareID);
        /// <summary>
        /// This is the GET on the share URI that ModifyShare and DeleteShare also use.
        /// </summary>
        [WebGet(UriTemplate = "/shares/{mShareID}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        [OperationContract]
        FilrShare GetShareDetails(string mShareID);

        /// <summary>
        /// This differs from ListSharesWithUser only by the literal by_user segment, so the two
        /// routes must keep distinct literals.
        /// </summary>
        [WebGet(UriTemplate = "/shares/by_user/{mUserID}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        [OperationContract]
        FilrSharesList ListSharesByUser(string mUserID);
        /// <summary>
        /// This is the with_user counterpart of ListSharesByUser, with the same parameter and the
        /// same FilrSharesList result type.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/shares/with_user/{mUserID}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        FilrSharesList ListSharesWithUser(string mUserID);

        /// <summary>
        /// The whole relative URL comes from the caller through the single {rqstURL} variable, so
        /// this operation has no fixed route of its own. The request body is a FilrLinkSendingEmail
        /// serialized as JSON, and the reply is read as a FilrShare.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "{rqstURL}", Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        FilrShare SendEmailLink(string rqstURL, FilrLinkSendingEmail rqst );

        /// <summary>
        /// The body is the list itself, serialized as a JSON array of FileRequest. The reply is
        /// returned as a raw string, not parsed into a type.
        /// </summary>
        [WebInvoke(UriTemplate = "/folders/{mDirectoryID}/file_request", Method = "POST", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        [OperationContract]
        string SendFileRequest(string mDirectoryID, List<FileRequest> rqst);

        /// <summary>
        /// This takes no parameters and returns the zone configuration as a FilrZoneConfig. As with
        /// the other GETs, RequestFormat has no effect because no request body is sent.
        /// </summary>
        [WebGet(UriTemplate = "/zone_config", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        [OperationContract]
        FilrZoneConfig GetZoneConfig();

    }
}
