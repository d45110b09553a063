/*
 * Keeps its GameObject active only when the PC flag is set; xboxOne and nintendoSwitch are not
 * read here.
 */
using UnityEngine;

public class PlatformSpecific : MonoBehaviour
{
	public bool xboxOne;
	public bool nintendoSwitch;
	public bool PC;
	
	private void Start()
	{
		gameObject.SetActive(PC);
	}
}
