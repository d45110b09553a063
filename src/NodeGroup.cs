/*
 * Handles stick navigation between a list of node items and drives a camera that follows the
 * selected node. Update reads a 2D axis once per new push and picks a neighbor, either by screen
 * angle over node positions or by a direction in world space. Both pickers search the current
 * node's links if it has any, and otherwise all nodes; locked nodes are never picked. Selection
 * lives in two indices into the node list, with -1 meaning none. CollectNodes must fill the list
 * before navigation or camera code can find anything.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NodeGroup : MonoBehaviour
{
	public Transform cameraTransform;

	public MenuView parentView;

	public Transform cursor;

	public Transform holoCursor;

	public NodeItem targetNode;

	public Action OnSelectionChanged;

	/// <summary>
	/// The axis from the last frame; a move fires only when the stick crosses axisSensitivity from
	/// below, so holding it steps once.
	/// </summary>
	[NonSerialized]
	public Vector2 prevInput;

	public Transform content;

	public bool use2DNavigation;

	public float cameraDistance = 10f;

	public List<NodeItem> nodes = new List<NodeItem>();

	public int prevSelectedIndex = -1;

	/// <summary>
	/// Index into nodes; -1 means nothing is selected, and both properties below return null then.
	/// </summary>
	public int selectedIndex = -1;

	public float selectionRange = 40f;

	public float selectionSpread = 60f;

	public float axisSensitivity = 0.25f;

	public float lookInputDeadZone = 0.2f;

	public bool inputEnabled = true;

	public NodeItem prevSelectedNode
	{
		get
		{
			if (prevSelectedIndex <= -1)
			{
				return null;
			}
			return nodes[prevSelectedIndex];
		}
	}

	public NodeItem selectedNode
	{
		get
		{
			if (selectedIndex <= -1)
			{
				return null;
			}
			return nodes[selectedIndex];
		}
	}

	private void Start()
	{
	}

	private void Update()
	{
		// Camera logic and input handling
		if (MetamapHolo.isGenerating || LevelMenu.isTransitioning)
		{
			cameraTransform.position = Vector3.Lerp(cameraTransform.position, Vector3.up * 10f, Time.unscaledDeltaTime * 20f);
			cameraTransform.rotation = Quaternion.Lerp(cameraTransform.rotation, Quaternion.Euler(90f, -90f, 0f), Time.unscaledDeltaTime * 20f);
			return;
		}

		if (null != parentView && parentView.input != null && inputEnabled)
		{
			Vector2 axis2D = parentView.input.GetAxis2D(RewiredActions.NodeX, RewiredActions.NodeY);
			if (axis2D.magnitude >= axisSensitivity && prevInput.magnitude < axisSensitivity)
			{
				// Converts the stick to degrees (57.29578 is 180/π) and subtracts the content's z
				// rotation, so the angle is measured in the rotated map's own frame.
				float angle = Mathf.Atan2(axis2D.y, axis2D.x) * 57.29578f - content.eulerAngles.z;
				NodeItem nodeInDirection = null;
				if (use2DNavigation)
				{
					nodeInDirection = GetNodeInDirection(angle, selectionRange, selectionSpread, selectedNode);
				}
				else
				{
					// 0.35 is the minimum dot product, so a candidate must lie within roughly 69.5
					// degrees of the input direction.
					nodeInDirection = GetNodeInDirection(axis2D, 0.35f, selectedNode);
				}
				if (null != nodeInDirection)
				{
					// selectedIndex is at least 0 here, because both pickers return null when no
					// node is selected.
					if (nodes[selectedIndex].node)
					{
						nodes[selectedIndex].node.selected = false;
					}
					if (nodeInDirection.node)
					{
						nodeInDirection.node.selected = true;
					}
					prevSelectedIndex = selectedIndex;
					for (int i = 0; i < nodes.Count; i++)
					{
						if (nodes[i] == nodeInDirection)
						{
							selectedIndex = i;
							break;
						}
					}
					UpdateCursorPosition();
					if (OnSelectionChanged != null)
					{
						OnSelectionChanged();
					}
				}
			}
			prevInput = axis2D;
		}

		if (nodes != null && nodes.Count > 0)
		{
			// A set targetNode overrides the selected node as the point the camera and holo cursor
			// orient toward.
			NodeItem nodeItem = targetNode ?? selectedNode;
			if (holoCursor)
			{
				holoCursor.position = nodes[selectedIndex].node.worldPosition;
				if (nodes.Count > 1)
				{
					holoCursor.rotation = Quaternion.LookRotation(-nodeItem.node.worldPosition, Vector3.up);
				}
			}
			if (null != cameraTransform)
			{
				float panInput = inputEnabled ? parentView.input.GetAxis(RewiredActions.ScrollX) : 0f;
				// The scroll axis is clamped to 0..1 and negated, so zoomInput only runs from -1
				// to 0.
				float zoomInput = (inputEnabled ? (-Mathf.Clamp(parentView.input.GetAxis(RewiredActions.ScrollY), 0f, 1f)) : 0f);
				if (Mathf.Abs(panInput) < lookInputDeadZone)
				{
					panInput = 0f;
				}
				if (Mathf.Abs(zoomInput) < lookInputDeadZone)
				{
					zoomInput = 0f;
				}
				// While the first node is selected and there is no target, the orientation comes
				// from the previously selected node when there is one.
				if (null == targetNode && selectedIndex == 0)
				{
					nodeItem = prevSelectedNode ?? nodeItem;
				}
				// rhs is the direction from the world origin to the reference node; with a single
				// node a small forward vector stands in, so the normalize has a direction.
				Vector3 rhs = ((nodes.Count == 1) ? (Vector3.forward * 0.1f) : nodeItem.node.worldPosition);
				// With cameraDistance 10 and no zoom, the camera sits 10 units outward from the
				// origin and 10 units up from the selected node. At full zoom (-1) that becomes 0
				// outward and 20 up. The cross product shifts it sideways by panInput*20.
				cameraTransform.position = Vector3.Lerp(cameraTransform.position, selectedNode.node.worldPosition + rhs.normalized * (cameraDistance + zoomInput * 10f) + Vector3.up * (cameraDistance - zoomInput * 10f) + Vector3.Cross(rhs.normalized, Vector3.up) * panInput * 20f, Time.unscaledDeltaTime * 5.5f);
				// This reduces to -rhs.normalized*(15+10*zoomInput) - up*10, a look direction down and
				// back toward the origin side.
				Vector3 lookDirection = rhs - (rhs + rhs.normalized * 5f + Vector3.up * 10f) + -rhs.normalized * (10f + 10f * zoomInput);
				cameraTransform.rotation = Quaternion.Lerp(cameraTransform.rotation, Quaternion.LookRotation(lookDirection, Vector3.up), Time.unscaledDeltaTime * 10f);
			}
		}
	}

	/// <summary>
	/// Finds the item by reference and selects its index; an item not in the list leaves the
	/// selection unchanged.
	/// </summary>
	public void Select(NodeItem node, bool sendEvent = true)
	{
		for (int i = 0; i < nodes.Count; i++)
		{
			if (nodes[i] == node)
			{
				Select(i, sendEvent);
				break;
			}
		}
	}

	public void Select(int index, bool sendEvent = true)
	{
		// Reselecting the current index returns early, so no selection event fires.
		if (selectedIndex == index)
		{
			return;
		}
		if (selectedIndex > -1 && selectedIndex < nodes.Count && nodes[selectedIndex].node)
		{
			nodes[selectedIndex].node.selected = false;
		}
		if (nodes[index].node)
		{
			nodes[index].node.selected = true;
		}
		prevSelectedIndex = selectedIndex;
		selectedIndex = index;
		UpdateCursorPosition();
		if (sendEvent && OnSelectionChanged != null)
		{
			OnSelectionChanged();
		}
	}

	/// <summary>
	/// Returns the first node within radius in list order, not the nearest one.
	/// </summary>
	public NodeItem GetNodeNearPoint(Vector3 point, float radius)
	{
		for (int i = 0; i < nodes.Count; i++)
		{
			if ((nodes[i].node.worldPosition - point).magnitude < radius)
			{
				return nodes[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Among the candidates, picks the one whose direction is closest to angle, within spread
	/// degrees. The range limit applies only when falling back to all nodes. Example: angle 90 with
	/// candidates at 80 and 130 degrees and spread 60 gives differences of 10 and 40, so the one at
	/// 80 wins.
	/// </summary>
	private NodeItem GetNodeInDirection(float angle, float range, float spread, NodeItem current)
	{
		if (null == current)
		{
			return null;
		}
		List<NodeItem> list = ((current.links.Count > 0) ? current.links : nodes);
		bool linksOnly = current.links.Count > 0;
		NodeItem result = null;
		float bestAngleDifference = 180f;
		for (int i = 0; i < list.Count; i++)
		{
			Vector2 offset = list[i].position - current.position;
			if (!(list[i] == current) && (linksOnly || !(offset.magnitude > range)) && !list[i].locked)
			{
				float candidateAngle = Mathf.Atan2(offset.y, offset.x) * 57.29578f;
				float angleDifference = Mathf.Abs(Mathf.DeltaAngle(angle, candidateAngle));
				if (angleDifference <= spread && angleDifference < bestAngleDifference)
				{
					result = list[i];
					bestAngleDifference = angleDifference;
				}
			}
		}
		return result;
	}

	private NodeItem GetNodeInDirection(Vector2 direction, float spread, NodeItem current)
	{
		if (null == current)
		{
			return null;
		}
		NodeItem nodeItem = targetNode ?? current;
		if (null == targetNode && selectedIndex == 0)
		{
			nodeItem = prevSelectedNode ?? nodeItem;
		}
		// Rotates the stick vector into a frame that looks from the reference node back toward the
		// origin, so pushing up moves toward the origin side.
		Vector3 inputDirection = Quaternion.LookRotation(-nodeItem.node.worldPosition, Vector3.up) * new Vector3(direction.x, 0f, direction.y).normalized;
		NodeItem result = null;
		float bestDot = -1f;
		List<NodeItem> list = ((current.links.Count > 0) ? current.links : nodes);
		for (int i = 0; i < list.Count; i++)
		{
			if (!(list[i] == current) && !list[i].locked)
			{
				Vector3 normalized = (list[i].node.worldPosition - current.node.worldPosition).normalized;
				float dot = Vector3.Dot(inputDirection, normalized);
				// The highest dot product wins, and it must also reach the spread threshold.
				if (dot > bestDot && dot >= spread)
				{
					bestDot = dot;
					result = list[i];
				}
			}
		}
		return result;
	}

	public void Clear()
	{
		// Resets both indices along with the list, so the properties return null instead of
		// reading stale indices.
		nodes.Clear();
		selectedIndex = -1;
		prevSelectedIndex = -1;
	}

	public void CollectNodes()
	{
		parentView = MenuView.GetParent(base.transform);
		nodes.Clear();
		// Rebuilds the list in sibling order from active NodeItem children. A child without a
		// NodeItem whose name contains "cursor" becomes the cursor. The selection indices are left
		// as they were.
		foreach (Transform item in content)
		{
			NodeItem component = item.GetComponent<NodeItem>();
			if ((null != component) && component.gameObject.activeSelf)
			{
				nodes.Add(component);
			}
			else if (item.name.ToLower().Contains("cursor"))
			{
				cursor = item;
			}
		}
		UpdateCursorPosition();
	}

	public void UpdateCursorPosition()
	{
		if (null != cursor)
		{
			if (selectedIndex > -1 && selectedIndex < nodes.Count)
			{
				cursor.gameObject.SetActive(true);
				// Moves the cursor to the end of the sibling order, after every node.
				cursor.transform.SetAsLastSibling();
				cursor.transform.position = nodes[selectedIndex].transform.position;
			}
			else
			{
				cursor.gameObject.SetActive(false);
			}
		}
	}
}
