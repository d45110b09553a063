/*
 * Serializable group of unlock conditions that ItemInfo requires all at once, paired with how long
 * the resulting unlock lasts. The indexer, count and enumerator pass straight through to the
 * conditions list.
 */
using System.Collections;
using System.Collections.Generic;
using System;

[Serializable]
public class UnlockConditionList : IEnumerable
{
    public UnlockDuration duration;
    public List<UnlockCondition> conditions = new List<UnlockCondition>();

    public UnlockCondition this[int index]
    {
        get
        {
            return conditions[index];
        }
        set
        {
            conditions[index] = value;
        }
    }

    public int count
    {
        get
        {
            return conditions.Count;
        }
    }

    /// <summary>
    /// The enumerator is non-generic, so a foreach over the list itself casts each item to the
    /// loop's declared type.
    /// </summary>
    public IEnumerator GetEnumerator()
    {
        return conditions.GetEnumerator();
    }
}
