/*
 * Opens, creates and deletes registry keys in an explicit 32- or 64-bit WOW64 view through
 * advapi32 P/Invoke calls, serving RegistryEditor's non-default views. Native handles are pulled
 * out of RegistryKey objects, and wrapped back into new ones, by reflection on private framework
 * members, so callers keep working with RegistryKey. Any nonzero native result is thrown as a
 * RegistryAccessException carrying a Win32Exception for the error code.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace L2AutoTradeBootstrap
{
public static class RegistryKeyWow
{
	[Flags]
	public enum RegOption
	{
		NonVolatile = 0x0,
		Volatile = 0x1,
		CreateLink = 0x2,
		BackupRestore = 0x4,
		OpenLink = 0x8
	}

	/// <summary>
	/// Access-mask bits for the native calls; WOW64_64Key or WOW64_32Key is ORed in to select the
	/// registry view.
	/// </summary>
	[Flags]
	public enum RegSAM
	{
		QueryValue = 0x0001,
		SetValue = 0x0002,
		CreateSubKey = 0x0004,
		EnumerateSubKeys = 0x0008,
		Notify = 0x0010,
		CreateLink = 0x0020,
		WOW64_32Key = 0x0200,
		WOW64_64Key = 0x0100,
		WOW64_Res = 0x0300,

		/// <summary>
		/// Worked values: Read is 0x20019, Write is 0x20006 and AllAccess is 0xF003F.
		/// </summary>
		Read = 0x00020000 | QueryValue | EnumerateSubKeys | Notify,
		Write = 0x00020000 | SetValue | CreateSubKey,
		Execute = Read,
		AllAccess = 0x000F0000 | QueryValue | SetValue | CreateSubKey | EnumerateSubKeys | Notify | CreateLink
	}

	public enum RegResult
	{
		CreatedNewKey = 0x00000001,
		OpenedExistingKey = 0x00000002
	}

	/// <summary>
	/// Field order and types must match the native structure, because it is passed by reference
	/// with sequential layout; CreateSubKey passes it default-initialized.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct SECURITY_ATTRIBUTES
	{
		public Int32 nLength;
		public IntPtr lpSecurityDescriptor;
		public Int32 bInheritHandle;
	}

	/// <summary>
	/// These functions return the Win32 error code directly, which is why callers test the return
	/// value rather than the last error.
	/// </summary>
	[DllImport("advapi32.dll", CharSet = CharSet.Auto)]
	static extern int RegOpenKeyEx(IntPtr hKey,
	   string subKey, Int32 ulOptions, RegSAM samDesired, out IntPtr hkResult);

	[DllImport("advapi32.dll", EntryPoint = "RegDeleteKeyEx", SetLastError = true)]
	private static extern int RegDeleteKeyEx(IntPtr hKey, string lpSubKey, RegSAM samDesired, uint Reserved);

	[DllImport("advapi32.dll", SetLastError = true)]
	static extern int RegCreateKeyEx(
	  IntPtr hKey,
	  string lpSubKey,
	  Int32 Reserved,
	  string lpClass,
	  RegOption dwOptions,
	  RegSAM samDesired,
	  ref SECURITY_ATTRIBUTES lpSecurityAttributes,
	  out IntPtr phkResult,
	  out RegResult lpdwDisposition);


	/// <summary>
	/// Returns null only for a null parent or a parent with a zero handle; any other failure,
	/// including a missing key, throws. Example: writable false with the 64-bit view requests
	/// 0x20019 | 0x100 = 0x20119.
	/// </summary>
	public static RegistryKey OpenSubKey(RegistryKey parentKey, string subKeyName, bool writable, bool use64BitView)
	{
		if (parentKey == null || GetRegistryKeyHandle(parentKey) == IntPtr.Zero) { return null; }

		RegSAM options = RegSAM.AllAccess;
		if (writable == false) options = RegSAM.Read;
		options |= (use64BitView) ? RegSAM.WOW64_64Key : RegSAM.WOW64_32Key;

		IntPtr subKeyHandle;
		int result = RegOpenKeyEx(GetRegistryKeyHandle(parentKey), subKeyName, 0, options, out subKeyHandle);
		if (result != 0) {
			throw new RegistryAccessException("Exception encountered opening registry key.", new Win32Exception(result));
		}
		// Passing ownsHandle as true lets disposing the returned RegistryKey close the native
		// handle.
		return PointerToRegistryKey(subKeyHandle, writable, true);
	}

	/// <summary>
	/// Always requests full access and returns a writable key, whether the key was newly created or
	/// already existed.
	/// </summary>
	public static RegistryKey CreateSubKey(RegistryKey parentKey, string subKeyName, bool use64BitView)
	{
		if (parentKey == null) { return null; }

		RegSAM options = RegSAM.AllAccess;
		options |= (use64BitView) ? RegSAM.WOW64_64Key : RegSAM.WOW64_32Key;

		IntPtr subKeyHandle;
		RegResult regResult;
		SECURITY_ATTRIBUTES securityAttributes = new SECURITY_ATTRIBUTES();
		int result = RegCreateKeyEx(GetRegistryKeyHandle(parentKey), subKeyName, 0, null, RegOption.NonVolatile, options, ref securityAttributes, out subKeyHandle, out regResult);
		if (result != 0) {
			throw new RegistryAccessException("Exception encountered creating registry key.", new Win32Exception(result));
		}
		return PointerToRegistryKey(subKeyHandle, true, true);
	}

    public static void DeleteKey(RegistryKey parentKey, string keyPath, bool use64BitView)
    {
        if (parentKey == null) { return; }
        
        RegSAM options = (use64BitView) ? RegSAM.WOW64_64Key : RegSAM.WOW64_32Key;

        // RegDeleteKeyEx deletes only a key without subkeys, so the subkeys go first
        using (RegistryKey key = OpenSubKey(parentKey, keyPath, true, use64BitView)) {
            // Works depth-first: children are removed recursively while the parent handle is open,
            // and that handle is disposed before the key itself is deleted.
            foreach (string subKeyName in key.GetSubKeyNames()) {
                DeleteKey(key, subKeyName, use64BitView);
            }
        }

        // The same view flag is passed so the key is removed from the view it was opened in.
        int result = RegDeleteKeyEx(GetRegistryKeyHandle(parentKey), keyPath, options, 0);
        if (result != 0) {
            throw new RegistryAccessException("Exception encountered deleting registry key.", new Win32Exception(result));
        }
    }

	/// <summary>
	/// Builds a RegistryKey from a raw handle through the non-public SafeRegistryHandle(IntPtr,
	/// bool) and RegistryKey(SafeRegistryHandle, bool) constructors. If a runtime lacks either one,
	/// GetConstructor yields null and the Invoke call fails.
	/// </summary>
	private static RegistryKey PointerToRegistryKey(IntPtr hKey, Boolean writable, Boolean ownsHandle)
	{
		// Create a new Registry key using the private constructor
		// Reflection is used to avoid re-coding the .net framework 
		BindingFlags privateConstructors = BindingFlags.Instance |
									   BindingFlags.NonPublic;
		// Get the constuctor info for these parameters
		Type safeRegistryHandleType = typeof(SafeHandleZeroOrMinusOneIsInvalid).Assembly.GetType("Microsoft.Win32.SafeHandles.SafeRegistryHandle");
		Type[] safeRegistryHandleParameters = new Type[] { typeof(System.IntPtr), typeof(Boolean) };
		ConstructorInfo safeRHandleConstructor = safeRegistryHandleType.GetConstructor(privateConstructors, null, safeRegistryHandleParameters, null);
		// Create the actual safe handle.  Note: Invoke() throws if an error occurs while using reflection 
		Object safeHandle = safeRHandleConstructor.Invoke(new Object[] { hKey, ownsHandle });

		Type[] registryKeyConstructorParameters = new Type[] { safeRegistryHandleType, typeof(Boolean) };
		Type registryKeyType = typeof(Microsoft.Win32.RegistryKey);
		ConstructorInfo registryKeyConstructor = registryKeyType.GetConstructor(privateConstructors, null, registryKeyConstructorParameters, null);
		return (RegistryKey)registryKeyConstructor.Invoke(new Object[] { safeHandle, writable });
	}
	
	/// <summary>
	/// Reads the private hkey field. The handle stays owned by registryKey, so the returned IntPtr
	/// is valid only while that key remains undisposed.
	/// </summary>
	private static IntPtr GetRegistryKeyHandle(RegistryKey registryKey)
	{
		// Get the type of a RegistryKey
		Type registryKeyType = typeof(Microsoft.Win32.RegistryKey);
		// Get the handle member info.  This is a private field so use reflection to get it
		FieldInfo fieldInfo = registryKeyType.GetField("hkey", BindingFlags.NonPublic | BindingFlags.Instance);
		SafeHandle safeHandle = (SafeHandle)fieldInfo.GetValue(registryKey);
		return safeHandle.DangerousGetHandle();
	}
}
}
