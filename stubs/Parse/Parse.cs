// Stand-in for the Parse SDK: the client calls the game makes; its backend is a server that is not here.
using System.Threading.Tasks;
using UnityEngine;

namespace Parse
{
	public class ParseUser
	{
		// No server to ask: the request finishes at once with nothing changed.
		public static Task EnableRevocableSessionAsync()
		{
			return Task.CompletedTask;
		}
	}

	public class ParseInitializeBehaviour : MonoBehaviour
	{
	}
}
