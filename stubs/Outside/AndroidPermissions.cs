// Stand-in for the AndroidPermissionsManager device plugin: keeps which permissions are granted;
// a request grants them and calls back, as a user pressing Allow.
using System;
using System.Collections.Generic;

public class AndroidPermissionCallback
{
    readonly Action<string> m_OnGranted;

    public AndroidPermissionCallback(Action<string> onGrantedCallback, Action<string> onDeniedCallback, Action<string> onDeniedAndDontAskAgainCallback = null)
    {
        m_OnGranted = onGrantedCallback;
    }

    public virtual void OnPermissionGranted(string permissionName) { m_OnGranted?.Invoke(permissionName); }
}

public class AndroidPermissionsManager
{
    static HashSet<string> s_Granted = new HashSet<string>();

    public static bool IsPermissionGranted(string permissionName) { return s_Granted.Contains(permissionName); }

    public static void RequestPermission(string[] permissionNames, AndroidPermissionCallback handler)
    {
        foreach (string p in permissionNames)
        {
            s_Granted.Add(p);
            handler?.OnPermissionGranted(p);
        }
    }

    internal static void Reset() { s_Granted = new HashSet<string>(); }
}
