// Stand-in for the Unity engine (UnityEngine) Transform and RectTransform: a plain stand-in that lets the plug-in run; not Unity.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component, IEnumerable
{
    internal Transform m_parent;
    internal List<Transform> children = new();
    internal Vector3 m_localPosition;
    Quaternion m_localRotation = Quaternion.identity;
    Vector3 m_localScale = Vector3.one;

    internal Transform() { }

    public Transform parent { get => m_parent; set => SetParent(value, true); }
    public void SetParent(Transform p) => SetParent(p, true);
    public void SetParent(Transform p, bool worldPositionStays)
    {
        if (ReferenceEquals(p, m_parent)) return;
        Vector3 wp = position, ws = lossyScale;
        Quaternion wr = rotation;
        if (m_parent != null) m_parent.children.Remove(this); else Host.roots.Remove(gameObject);
        m_parent = p;
        if (p != null) p.children.Add(this); else Host.roots.Add(gameObject);
        if (!worldPositionStays) return;
        rotation = wr;
        position = wp;
        Vector3 ps = p != null ? p.lossyScale : Vector3.one;
        localScale = new Vector3(ps.x != 0 ? ws.x / ps.x : ws.x, ps.y != 0 ? ws.y / ps.y : ws.y, ps.z != 0 ? ws.z / ps.z : ws.z);
    }

    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];
    public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

    // Finds inactive children too; "a/b/c" walks down by name.
    public Transform Find(string n)
    {
        Transform t = this;
        foreach (string part in n.Split('/'))
        {
            t = t.children.Find(c => c.name == part);
            if (t == null) return null;
        }
        return t;
    }

    public virtual Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
    public Quaternion localRotation { get => m_localRotation; set => m_localRotation = value; }
    public Vector3 localScale { get => m_localScale; set => m_localScale = value; }
    public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

    // World = parent world * (T R S) of the local values.
    public Vector3 position
    {
        get => m_parent != null ? m_parent.TransformPoint(localPosition) : localPosition;
        set => localPosition = m_parent != null ? m_parent.InverseTransformPoint(value) : value;
    }
    public Quaternion rotation
    {
        get => m_parent != null ? m_parent.rotation * localRotation : localRotation;
        set => localRotation = m_parent != null ? Quaternion.Inverse(m_parent.rotation) * value : value;
    }
    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
    public Vector3 lossyScale => m_parent != null ? Vector3.Scale(m_parent.lossyScale, localScale) : localScale;

    /// <summary>
    /// Unity's TransformPoint and InverseTransformPoint are public; this stub makes both internal,
    /// and neither takes account of a parent's pivot or rect.
    /// </summary>
    internal Vector3 TransformPoint(Vector3 p)
    {
        var q = localPosition + localRotation * Vector3.Scale(localScale, p);
        return m_parent != null ? m_parent.TransformPoint(q) : q;
    }
    internal Vector3 InverseTransformPoint(Vector3 p)
    {
        var q = Quaternion.Inverse(localRotation) * ((m_parent != null ? m_parent.InverseTransformPoint(p) : p) - localPosition);
        return new Vector3(q.x / localScale.x, q.y / localScale.y, q.z / localScale.z);
    }
}

// Plain layout: the parent's rect (the screen for a root or a non-Rect parent) and the anchors give
// size and pivot position; localPosition is derived from (and written back to) anchoredPosition.
public sealed class RectTransform : Transform
{
    public enum Axis { Horizontal, Vertical }

    public Vector2 anchorMin { get; set; } = new(0.5f, 0.5f);
    public Vector2 anchorMax { get; set; } = new(0.5f, 0.5f);
    public Vector2 pivot { get; set; } = new(0.5f, 0.5f);
    public Vector2 anchoredPosition { get; set; }
    public Vector2 sizeDelta { get; set; } = new(100f, 100f);

    internal RectTransform() { }

    Rect ParentRect => m_parent is RectTransform p ? p.rect : new Rect(0f, 0f, Screen.width, Screen.height);

    public Rect rect
    {
        get
        {
            var pr = ParentRect;
            float w = (anchorMax.x - anchorMin.x) * pr.width + sizeDelta.x, h = (anchorMax.y - anchorMin.y) * pr.height + sizeDelta.y;
            return new Rect(-pivot.x * w, -pivot.y * h, w, h);
        }
    }

    Vector2 AnchorPoint
    {
        get
        {
            var pr = ParentRect;
            return new Vector2(pr.x + pr.width * (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x),
                pr.y + pr.height * (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y));
        }
    }

    public override Vector3 localPosition
    {
        get { var a = AnchorPoint + anchoredPosition; return new Vector3(a.x, a.y, m_localPosition.z); }
        set { anchoredPosition = (Vector2)value - AnchorPoint; m_localPosition.z = value.z; }
    }

    public void SetSizeWithCurrentAnchors(Axis axis, float size)
    {
        var pr = ParentRect;
        var d = sizeDelta;
        if (axis == Axis.Horizontal) d.x = size - pr.width * (anchorMax.x - anchorMin.x);
        else d.y = size - pr.height * (anchorMax.y - anchorMin.y);
        sizeDelta = d;
    }
}
