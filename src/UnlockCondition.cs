/*
 * A single serializable unlock test: its type, a comparison mode, and string and integer operands.
 */
using System;

[Serializable]
public class UnlockCondition
{
    public UnlockConditionType type;

    public UnlockConditionCompare compare;

    public string strValue;

    public int intValue;
}
