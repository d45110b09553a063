/*
 * Item info that also carries a serialized text content string.
 */
using UnityEngine;

[System.Serializable]
public class CodexInfo : ItemInfo
{
    public string content;
}
