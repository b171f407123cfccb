/*
 * CredRead calls CredReadW for the target and copies the user name and blob out of the native
 * credential structure into a managed Credential. After a successful read it frees the native
 * buffer with CredFree, even if copying throws.
 */
using System;
using System.Runtime.InteropServices;

namespace FilrRestLib
{
    /// <summary>
    /// Reads a generic credential from the Windows credential store (advapi32). Windows only:
    /// elsewhere CredRead throws, as the DLL is missing.
    /// </summary>
    public static class Authentication
    {
        public enum CRED_TYPE
        {
            GENERIC = 1
        }

        public class Credential
        {
            public string UserName;
            public byte[] CredentialBlob;
        }

        /// <summary>
        /// Mirrors the Win32 CREDENTIALW layout field by field; PtrToStructure depends on this
        /// order and these sizes, so the fields must not be reordered.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct NativeCredential
        {
            public int Flags;
            public int Type;
            public IntPtr TargetName;
            public IntPtr Comment;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
            public int CredentialBlobSize;
            public IntPtr CredentialBlob;
            public int Persist;
            public int AttributeCount;
            public IntPtr Attributes;
            public IntPtr TargetAlias;
            public IntPtr UserName;
        }

        /// <summary>
        /// SetLastError lets a caller read Marshal.GetLastWin32Error after CredRead returns false,
        /// for example when no credential exists for the target.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CredReadW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool NativeCredRead(string target, CRED_TYPE type, int flags, out IntPtr credential);

        [DllImport("advapi32.dll", EntryPoint = "CredFree")]
        private static extern void NativeCredFree(IntPtr credential);

        /// <summary>
        /// Reads the credential stored under target; credential is null when there is none.
        /// </summary>
        public static bool CredRead(string target, CRED_TYPE type, int flags, out Credential credential)
        {
            // Set first so that a failed read leaves the out value null.
            credential = null;
            IntPtr handle;
            if (!NativeCredRead(target, type, flags, out handle))
            {
                return false;
            }
            try
            {
                var native = (NativeCredential)Marshal.PtrToStructure(handle, typeof(NativeCredential));
                credential = new Credential();
                credential.UserName = Marshal.PtrToStringUni(native.UserName);
                // The blob is copied into a managed array because its pointer is no longer valid
                // once CredFree runs; a size of 0 gives an empty array.
                credential.CredentialBlob = new byte[native.CredentialBlobSize];
                if (native.CredentialBlobSize > 0)
                {
                    Marshal.Copy(native.CredentialBlob, credential.CredentialBlob, 0, native.CredentialBlobSize);
                }
            }
            finally
            {
                NativeCredFree(handle);
            }
            return true;
        }
    }
}
