/*
 * A navigable map node. Its 2D position is the x/y of its local position, and its level-node
 * component is looked up once and then cached. It keeps a list of linked items and a parallel list
 * of link objects.
 */
using System.Collections.Generic;
using UnityEngine;

public class NodeItem : MonoBehaviour
{
	public bool locked;

	private Metamap.LevelNode _node;

	public List<NodeItem> links = new List<NodeItem>();

	public List<GameObject> linkObjs = new List<GameObject>();

	public Vector2 position
	{
		get
		{
			Vector3 localPosition = base.transform.localPosition;
			return new Vector2(localPosition.x, localPosition.y);
		}
	}

	public Metamap.LevelNode node
	{
		get
		{
			if (null == _node)
			{
				_node = GetComponent<Metamap.LevelNode>();
			}
			return _node;
		}
	}

	public void Link(NodeItem item)
	{
		// Linking is made both ways and skips duplicates. A null is added to linkObjs with each
		// link so that both lists keep the same length and order.
		if (!IsLinkedTo(item))
		{
			links.Add(item);
			linkObjs.Add(null);
		}
		if (!item.IsLinkedTo(this))
		{
			item.links.Add(this);
			item.linkObjs.Add(null);
		}
	}

	public bool IsLinkedTo(NodeItem item)
	{
		for (int i = 0; i < links.Count; i++)
		{
			if (links[i] == item)
			{
				return true;
			}
		}
		return false;
	}

	private void Start()
	{
	}

	private void Update()
	{
	}

	private void OnDrawGizmosSelected()
	{
		for (int i = 0; i < links.Count; i++)
		{
			// In the editor, draws a line to each link while the node is selected.
			Gizmos.DrawLine(node.worldPosition, links[i].node.worldPosition);
		}
	}
}
