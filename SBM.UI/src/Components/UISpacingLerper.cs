/*
 * Lays out the active direct children along one axis at a fixed spacing and eases them toward
 * their slots. Refresh keeps the children list in step with the actual hierarchy, optionally sorts
 * it by name and mirrors its order into sibling order. When anything changed, Refresh recomputes
 * the target coordinates. LateUpdate refreshes every frame, then snaps children in edit mode or
 * blends them toward their targets in play mode.
 */
using Torviza.Utilities;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SBM.UI.Components
{
[ExecuteInEditMode]
public class UISpacingLerper : MonoBehaviour
{
    [SerializeField]
    private float spacing;

    [SerializeField]
    private float lerpRate;

    [SerializeField]
    private Axis axis;

    [SerializeField]
    private Align alignment;

    [SerializeField]
    private Order sortBy;

    [SerializeField]
    private bool invertSorting;

    /// <summary>
    /// children and targetPositions are index-aligned, and every add or remove touches both lists.
    /// </summary>
    private List<Transform> children = new List<Transform>();
    private List<float> targetPositions = new List<float>();
    /// <summary>
    /// Stops a nested Refresh from starting while one is already running.
    /// </summary>
    private bool refreshInProgress;

    private void OnValidate()
    {
        Refresh(true);
    }

    private void OnEnable()
    {
        // Snaps children to their slots on enable instead of easing them in from wherever they
        // were.
        ApplyFinalTargetPositions();
    }

    private void OnTransformChildrenChanged()
    {
        Refresh(false);
    }

    private void LateUpdate()
    {
        Refresh(false);

        //editor and not play? set instantly without lerp.
        bool immediate = Application.isEditor && !Application.isPlaying;

        if (immediate)
        {
            ApplyFinalTargetPositions();
        }
        else
        {
            for (int i = 0; i < children.Count; i++)
            {
                var child = children[i];
                var currPos = child.localPosition;
                var targetPos = GetChildTargetLocalPos(child);
                // The blend factor is lerpRate times the unscaled frame time, so motion continues
                // while Time.timeScale is zero.
                child.localPosition = Mathfx.Hermite(currPos, targetPos, lerpRate * Time.unscaledDeltaTime);
            }
        }
    }

    private void RemoveChild(int index)
    {
        children.RemoveAt(index);
        targetPositions.RemoveAt(index);
    }

    private bool RemoveNullChildren()
    {
        bool changed = false;
        // Iterating backward means a removal never skips the next entry.
        for (int i = children.Count - 1; i >= 0; i--)
        {
            if (children[i] == null)
            {
                RemoveChild(i);
                changed = true;
            }
        }
        return changed;
    }

    private bool RemoveUnparentedChildren()
    {
        bool changed = false;
        for (int i = children.Count - 1; i >= 0; i--)
        {
            if (children[i].parent != transform)
            {
                RemoveChild(i);
                changed = true;
            }
        }
        return changed;
    }

    private bool RemoveDeactivatedChildren()
    {
        bool changed = false;
        for (int i = children.Count - 1; i >= 0; i--)
        {
            var child = children[i];
            if (!child.gameObject.activeSelf)
            {
                RemoveChild(i);
                changed = true;
            }
        }
        return changed;
    }

    private bool ScanForNewChildTransforms()
    {
        bool changed = false;
        for (int i = 0; i < transform.childCount; i++)
        {
            var child = transform.GetChild(i);
            // Each new child gets a placeholder target of 0 until RecalculateTargetPositions runs;
            // with invertSorting, new children go to the front of the list.
            if (child.gameObject.activeSelf && !children.Contains(child))
            {
                if (invertSorting)
                {
                    children.Insert(0, child);
                    targetPositions.Insert(0, 0f);
                }
                else
                {
                    children.Add(child);
                    targetPositions.Add(0f);
                }
                changed = true;
            }
        }
        return changed;
    }

    private void RecalculateTargetPositions()
    {
        int childCount = children.Count(t => t.gameObject.activeSelf); //include only active gameobjects

        var rt = GetComponent<RectTransform>();
        var rect = rt.rect;

        var halfRectSize = new Vector2(rect.width / 2f, rect.height / 2f);

        float min = 0f;
        float max = 0f;
        switch (axis)
        {
            case Axis.X:
                min = -halfRectSize.x;
                max = halfRectSize.x;
                break;
            case Axis.Y:
                min = -halfRectSize.y;
                max = halfRectSize.y;
                break;
        }

        // A single child sits at coordinate 0 whatever the alignment; with no children, the loop
        // below does not run.
        if (childCount == 1)
        {
            targetPositions[0] = 0f; //positions just means a coordinate on an axis
            return;
        }

        //alignment
        float dSpaceTotalSize = spacing * (childCount - 1);
        // Center spans around 0, Min starts at the rect's lower edge on the axis, and Max ends at
        // its upper edge.
        float dStartPoint = 0f;
        float dEndPoint = 0f;
        switch (alignment)
        {
            case Align.Center:
                {
                    dStartPoint = -dSpaceTotalSize / 2f;
                    dEndPoint = dSpaceTotalSize / 2f;
                    break;
                }
            case Align.Min:
                {
                    dStartPoint = min;
                    dEndPoint = min + dSpaceTotalSize;
                    break;
                }
            case Align.Max:
                {
                    dEndPoint = max;
                    dStartPoint = max - dSpaceTotalSize;
                    break;
                }
        }

        // Slots are filled from the end of the list, so index 0 gets dEndPoint. For example, with
        // spacing 10, three children and Center alignment, start is -10 and end is 10: index 2
        // gets -10, index 1 gets 0 and index 0 gets 10.
        for (int i = 0; i < childCount; i++)
        {
            float dPCT = (float)i / (float)(childCount - 1);
            int index = childCount - 1 - i;
            float dVal = Mathf.Lerp(dStartPoint, dEndPoint, dPCT);
            targetPositions[index] = dVal;
        }
    }

    private Vector3 GetChildTargetLocalPos(Transform child)
    {
        int index = children.IndexOf(child);
        var oldPos = child.localPosition;
        var newPos = oldPos;
        // Only the chosen axis takes the target; the other in-plane axis is forced to 0 and z is
        // kept.
        switch (axis)
        {
            case Axis.X:
                newPos.x = targetPositions[index];
                newPos.y = 0f;
                break;
            case Axis.Y:
                newPos.x = 0f;
                newPos.y = targetPositions[index];
                break;
        }
        return newPos;
    }

    private void Refresh(bool forceRecalculate = false)
    {
        if (refreshInProgress)
            return;

        refreshInProgress = true;

        // A forced call recalculates the targets even when the set of children is unchanged.
        bool wasChanged = forceRecalculate;

        wasChanged |= RemoveNullChildren();
        wasChanged |= RemoveUnparentedChildren();
        wasChanged |= RemoveDeactivatedChildren();
        wasChanged |= ScanForNewChildTransforms(); //scan actual children and add new ones to our List

        if (sortBy == Order.Name)
        {
            // Name sorting is reapplied on every refresh, so a renamed child changes place; Added
            // order keeps insertion order.
            children.Sort((x, y) => string.Compare(x.name, y.name, System.StringComparison.InvariantCulture));

            if (invertSorting)
            {
                children.Reverse();
            }
        }

        // Each child's sibling index follows its list position, so the hierarchy order matches the
        // layout order.
        for (int i = children.Count - 1; i >= 0; i--)
        {
            children[i].SetSiblingIndex(i);
        }

        // Targets are recomputed only on a change or a forced call, so resizing the RectTransform
        // alone leaves Min and Max targets as they were until the next forced refresh.
        if (wasChanged)
            RecalculateTargetPositions();

        refreshInProgress = false;
    }

    [ContextMenu("Apply final target positions")]
    public void ApplyFinalTargetPositions()
    {
        // Forces a full recalculation, then snaps every child straight to its slot.
        Refresh(true);

        for (int i = 0; i < children.Count; i++)
        {
            var child = children[i];
            child.localPosition = GetChildTargetLocalPos(child);
        }
    }

    [System.Serializable]
    public enum Align
    {
        Center,
        Min,
        Max,
    }

    [System.Serializable]
    public enum Axis
    {
        X,
        Y,
    }

    [System.Serializable]
    public enum Order
    {
        Added,
        Name,
    }
}
}
