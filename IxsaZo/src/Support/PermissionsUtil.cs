/*
 * Maps request ids to Android runtime permissions and runs a callback once every permission for an
 * id is granted. AskForPermission runs the callback at once when all permissions are already held;
 * otherwise it asks the fragment to request them under the same id.
 * ProcessRequestPermissionsResult takes the resulting arrays and runs the callback only if nothing
 * was denied.
 */
using System.Collections;
using Android.Content.PM;
using IxsaZo.Logging;

namespace IxsaZo.Support
{
    using System;
    using global::Android.Support.V4.App;

    public static class PermissionsUtil
    {
        public const int RequestStoragePermissionId = 1001;
        public const int RequestCameraPermissionId = 1002;
        public const string CameraPermission = "android.permission.CAMERA";
        public const string WriteStoragePermission = "android.permission.WRITE_EXTERNAL_STORAGE";

        private static readonly Logger logger = LogManager.GetLogger( nameof(PermissionsUtil) );

        public static void AskForPermission( Fragment requestOwner, int requestPermissionId, Action onPermissionGrantedMethod )
        {
            var permissions = GetPermissionsByRequestIds( requestPermissionId );

            // Unknown request ids yield no permissions, so nothing is requested and the callback
            // does not run.
            if( permissions.Length == 0 )
            {
                return;
            }

            var permissionGranted = true;


            foreach( var permission in permissions )
            {
                // Every permission is checked, and the callback needs all of them to be granted.
                permissionGranted &= requestOwner.Context.CheckSelfPermission( permission ) == Permission.Granted;
            }

            if( permissionGranted )
            {
                onPermissionGrantedMethod.Invoke();
            }

            else
            {
                // Android delivers this request id back with the result, which lets the result be
                // matched to this request.
                requestOwner.RequestPermissions( permissions, requestPermissionId );
            }
        }

        public static void ProcessRequestPermissionsResult( string[] permissions, Permission[] grantResults, Action onPermissionGrantedMethod )
        {
            var permissionGranted = true;

            // The loop stops at the first denied permission and logs it; with empty arrays the
            // loop is skipped and the callback runs.
            for( var i = 0; i < permissions.Length; i++ )
            {
                permissionGranted &= grantResults[i] == Permission.Granted;

                if( !permissionGranted )
                {
                    logger.Debug( "{0} permission is denied.", permissions[i] );
                    return;
                }
            }

            onPermissionGrantedMethod.Invoke();
        }

        private static string[] GetPermissionsByRequestIds( int requestId )
        {
            var permissions = new ArrayList();

            switch( requestId )
            {
                case RequestStoragePermissionId:
                    permissions.Add( WriteStoragePermission );
                    break;
                case RequestCameraPermissionId:
                    // The camera request also asks for write storage.
                    permissions.Add( CameraPermission );
                    permissions.Add( WriteStoragePermission );
                    break;
                default:
                    logger.Debug( "Wrong permission request id : {0}", requestId );
                    break;
            }

            // ArrayList.ToArray with typeof(string) builds a typed array, which is what makes the
            // cast to string[] valid.
            return (string[])permissions.ToArray(typeof(string));
        }
    }
}
