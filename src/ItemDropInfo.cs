/*
 * Pairs an item with its cumulative drop weight for Core's table.
 */
using UnityEngine;

public class ItemDropInfo  {

    public float dropValue;
    public object item;

    public ItemDropInfo()
    {

    }
}
