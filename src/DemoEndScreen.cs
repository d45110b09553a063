/*
 * A menu view whose handlers show TitleScreen through its parent or open a URL.
 */
using UnityEngine;

public class DemoEndScreen : MenuView 
{	
	public void OnReturnToMenuClicked()
	{
		parent.Show("TitleScreen");
	}

	public void OpenURL( string url )
	{
		Application.OpenURL(url);
	}
}
