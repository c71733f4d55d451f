using UnityEngine;
using System.Runtime.InteropServices;

public class NativeInterface : MonoBehaviour
{
    /// <summary>
    /// Declared to call a native library entry point; DoNativeInit does not call it.
    /// </summary>
    [DllImport("RTSMacUtilities", EntryPoint = "DoSomething")]
    static private extern int DoSomething();

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	}

    static public void DoNativeInit()
    {
    }
}
