/*
 * Appends the static score to an attached Text on start; Replay reloads the Game scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Menu : MonoBehaviour
{
	public static int score;

	private void Start()
	{
		var text = GetComponent<Text>();
		if (text)
			text.text += "\nScore: $"+ score;
	}
	
	public void Replay()
	{
		SceneManager.LoadScene("Game");
	}

	private void Update()
	{
	}
}
