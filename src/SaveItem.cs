/*
 * Holds references for one save-list entry: its file, display texts, timestamp and buttons.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SaveItem : MonoBehaviour
{
	public string file;

	public Text nameText;

	public Text difficultyText;

	public DateTime dateTime;

	public Text timeText;

	public Text[] levelText;

	public UIButton deleteButton;

	public UIButton continueButton;

	public UIButton deleteButton2;

	private void Start()
	{
	}

	private void Update()
	{
	}
}
