// Stand-in for the Diffusion sharing plug-in: the component holding the object that receives OnCompleted/OnCancelled.
using UnityEngine;

public class Diffusion : MonoBehaviour
{
	public GameObject eventReceiver;
}

public enum DiffusionPlatform
{
}
