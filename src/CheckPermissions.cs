/*
 * Checks and requests Android external storage read and write permissions through
 * AndroidPermissionsManager; on any other platform both checks report granted. CheckSD passes only
 * when both are held, and GrantSD requests read before write.
 */
using UnityEngine;

public class CheckPermissions : MonoBehaviour {
	private const string READ_PERMISSION = "android.permission.READ_EXTERNAL_STORAGE";
	private const string WRITE_PERMISSION = "android.permission.WRITE_EXTERNAL_STORAGE";
	public static bool CheckSD(){
		return CheckRead () && CheckWrite ();
	}
	public static void GrantSD(){
		ReadGrant ();
		WriteGrant ();
	}
	public static bool CheckRead(){
		if (Application.platform != RuntimePlatform.Android) {
			return true;
		}
		return AndroidPermissionsManager.IsPermissionGranted (READ_PERMISSION);
	}
	public static bool CheckWrite(){
		if (Application.platform != RuntimePlatform.Android) {
			return true;
		}
		return AndroidPermissionsManager.IsPermissionGranted (WRITE_PERMISSION);
	}
	public static void ReadGrant(){
		string[] permissions = { READ_PERMISSION };
		// Both callbacks are empty, so callers learn the result only by calling CheckRead,
		// CheckWrite or CheckSD again.
		AndroidPermissionCallback readcb = new AndroidPermissionCallback ((string grantedPermission) => {
			
		},(string deniedPermission) => {
		});
		AndroidPermissionsManager.RequestPermission (permissions, readcb);
	}
	public static void WriteGrant(){
		string[] permissions = { WRITE_PERMISSION };
		AndroidPermissionCallback writecb = new AndroidPermissionCallback ((string grantedPermission) => {
		},(string deniedPermission) => {
		});
		AndroidPermissionsManager.RequestPermission (permissions, writecb);
	}
}
