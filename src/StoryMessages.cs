using UnityEngine;

/// <summary>
/// Lines of story shown in the sky at the start of a round.
/// </summary>
public class StoryMessages : MonoBehaviour
{
	public string[] messages;

	// One message at random, or an empty string when there are none.
	public string GetRandomMessage()
	{
		if (messages == null || messages.Length == 0)
		{
			return string.Empty;
		}
		return messages[Random.Range(0, messages.Length)];
	}
}
