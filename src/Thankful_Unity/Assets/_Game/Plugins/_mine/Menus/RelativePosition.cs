/*
 * Places a transform in world space either against the UI camera's screen rect or against another
 * object's RelativePosition, which builds a tree in which each node keeps a list of its children.
 * An update positions the node and then recurses into its children, because each child reads its
 * parent's new world position. Property setters mark the node dirty so Update recomputes it; the
 * camera-change event calls UpdateAllNodes, where only root nodes start a pass. A SizedObject on
 * the node or on its parent adds offsets from content size and anchor, and a parent can widen its
 * content rect to cover its children's.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class RelativePosition : MonoBehaviour
{
    /// <summary>
    /// When false, the node keeps its current position but still updates its children.
    /// </summary>
    public bool _doUpdate = true;

    // 0 -> left, 1 -> right
    // 0 => down, 1 => up
    [SerializeField] private Vector2 m_anchor;
    /// <summary>
    /// Fraction of the reference rect, either the screen or the parent's content: (0,0) is
    /// lower-left, (1,1) upper-right, (0.5,0.5) center.
    /// </summary>
    public Vector2 _anchor
    {
        get { return m_anchor; }
        set
        {
            m_anchor = value;
            _isDirty = true;
        }
    }

    /// <summary>
    /// World-space offset, added after anchor placement.
    /// </summary>
    [SerializeField] private Vector3 m_position;
    public Vector3 _position
    {
        get { return m_position; }
        set
        {
            m_position = value;
            _isDirty = true;
        }
    }
   
    [SerializeField] private bool m_isRelative;
    /*
     * Can be relative to the screen (orthographic camera) or to another RelativePosition.
     */
    public bool _isRelative
    {
        get { return m_isRelative; }
        set
        {
            // Any assignment clears _parentObject first, even when setting true, so _isRelative
            // has to be set before _parentObject.
            _parentObject = null;
            m_isRelative = value;
            _isDirty = true;
        }
    }

    [SerializeField] private GameObject m_parentObject;
    /*
     * Keep in mind that setting the parent will also set _isRelative to true.
     * This means that the RelativePosition won't be relative to the screen anymore.
     * To unset the parent you have to set _isRelative to false explicitely.
     */
    public GameObject _parentObject
    {
        get { return m_parentObject; }
        set
        {
            // Order matters: detaching has to use the old parent, and the cached parent transform,
            // content and RelativePosition must be cleared so AttachToParent resolves them against
            // the new object. Attaching happens only when the node is relative and the object is
            // not null.
            DeatachFromParent();
            m_parentObject = value;
            m_parent = null;
            m_parentContent = null;
            m_parentRP = null;
            AttachToParent();
            _isDirty = true;
        }
    }

    [SerializeField] private bool m_respectContent;
    public bool _respectContent
    {
        get { return m_respectContent; }
        set
        {
            m_respectContent = value;
            _isDirty = true;
        }
    }

    [SerializeField] private bool m_respectChildrenContent;
    public bool _respectChildrenContent
    {
        get { return m_respectChildrenContent; }
        set
        {
            m_respectChildrenContent = value;
            _isDirty = true;
        }
    }

    [SerializeField] private Vector2 m_contentAnchor;
    public Vector2 _contentAnchor
    {
        get { return m_contentAnchor; }
        set
        {
            m_contentAnchor = value;
            _isDirty = true;
        }
    }

    public tk2dCamera _camera { get { return FlexibleUICamera._camera; } }

    /// <summary>
    /// Fraction of the screen's growth beyond native size that is added to the position: with
    /// (0.5,0) and a screen 200 wider than native, x moves by 100, which is scaled again by the
    /// content anchor when content is respected.
    /// </summary>
    [SerializeField] private Vector2 m_screenDeltaMultiplier;
    public Vector2 _screenDeltaMultiplier
    {
        get { return m_screenDeltaMultiplier; }
        set
        {
            m_screenDeltaMultiplier = value;
            _isDirty = true;
        }
    }

    private Transform m_t;
    public Transform _t
    {
        get { return m_t != null ? m_t : m_t = transform; }
    }

    private SizedObject m_content;
    private SizedObject _content
    {
        get
        {
            if (!_respectContent) { return null; }
            // Returns null unless _respectContent is set; otherwise it caches this object's
            // SizedObject, adding one if missing.
            return m_content != null ? m_content : m_content = HelperMethods.GetOrAddComponent<SizedObject>(gameObject);
        }
    }

    private Transform m_parent;
    private Transform _parent
    {
        get { return !_isChild ? null : (m_parent != null ? m_parent : m_parent = _parentObject.transform); }
    }

    private SizedObject m_parentContent;
    private SizedObject _parentContent
    {
        get { return !_isChild ? null : (m_parentContent != null ? m_parentContent : m_parentContent = _parentObject.GetComponent<SizedObject>()); }
    }

    private RelativePosition m_parentRP;
    private RelativePosition _parentRP
    {
        // Because of GetOrAddComponent, pointing at any object adds a RelativePosition to it if it
        // has none, which makes it a tree node.
        get { return !_isRelative || _parentObject == null ? null : (m_parentRP != null ? m_parentRP : m_parentRP = HelperMethods.GetOrAddComponent<RelativePosition>(_parentObject)); }
    }

    private bool _isChild { get { return _isRelative && _parentRP != null; } }

    protected List<RelativePosition> _children = new List<RelativePosition>();

    private bool _isDirty;

    private void Awake()
    {
        m_t = null;
        // Going through the setter rebuilds the parent's _children entry, since that list is not
        // serialized; m_t is reset so the transform is fetched again.
        _parentObject = m_parentObject;

        FlexibleUICamera._onCameraUpdate += UpdateAllNodes;
        UpdateAllNodes();
    }

    private void OnDestroy()
    {
        FlexibleUICamera._onCameraUpdate -= UpdateAllNodes;

        // Clearing the parent removes this node from the parent's list, so later passes skip it.
        _parentObject = null;
    }

    private void Update()
    {
        if (_isDirty) { UpdateValues(); }
    }

    private void UpdateAsParent()
    {
        // With no UI camera nothing moves and the dirty flag stays set, so Update tries again next
        // frame.
        if (_camera == null) { return; }

        if (!_doUpdate)
        {
            UpdateChildren();
            return;
        }

        Vector3 newPosition = Vector3.zero;
        Vector2 dimention = Vector2.zero;

        if (_isChild)
        {
            if (_parentContent != null)
            {
                // get the correct content size and anchor of our parent    
                _parentContent.UpdateValues();
                SizedObject parentContent = _parentContent;
                dimention = parentContent._dimensions.Multiply(new Vector2(_parent.localScale.x, _parent.localScale.y));
                Vector2 delta = (_anchor - parentContent._anchor).Multiply(dimention);
                newPosition += new Vector3(delta.x, delta.y, 0);
            }

            // set our position
            newPosition += _parent.position;
        }
        else
        {
            // Root case: screen rect origin plus anchor times screen size; anchor (1,1) on a
            // 1024x768 rect at the origin gives (1024,768).
            Rect screenRect = _camera.ScreenExtents;
            dimention = new Vector2(screenRect.width, screenRect.height);

            // set our position correctly in world space based on our anchor
            newPosition += new Vector3(screenRect.x, screenRect.y, 0);
            newPosition += _anchor.Multiply(dimention).ToVector3(0);
        }

        // set our position correctly in world space based on our local position
        newPosition += _position;

        Rect nativeRect = _camera.NativeScreenExtents;
        Rect screenRect2 = _camera.ScreenExtents;
        Vector2 screenDelta = new Vector2(screenRect2.width - nativeRect.width, screenRect2.height - nativeRect.height).Multiply(_screenDeltaMultiplier);

        // Shifts by (content anchor minus _contentAnchor) times the content size, so the chosen
        // point of our own content lands on the computed position.
        if (_respectContent)
        {
            // get the correct content anchor of our parent
            _content.UpdateValues();
            Vector2 dim = _content._dimensions;
            Vector2 anc = _content._anchor;

            // The old anchor point is kept in world space while the rect grows to the union of our
            // rect and the rects of children that respect content. Our rect x 0..100 with anchor
            // 0.5 (point 50), widened to 0..200 by a child, gives anc.x 0.25.
            if (_respectChildrenContent && _children.Count != 0)
            {
                Rect r1 = _content.GetRect();
                Vector2 oldContentCenterInWorld = dim.Multiply(anc) + new Vector2(r1.xMin, r1.yMin);
                Rect r2 = HelperMethods.Union(_children.Filter(c => c._respectContent).Map(c => c._content.GetRect()));
                r1 = HelperMethods.Union(r1, r2);
                anc = (oldContentCenterInWorld - new Vector2(r1.xMin, r1.yMin)).Map(v => new Vector2(v.x / r1.width, v.y / r1.height));
                dim = new Vector2(r1.width, r1.height);
            }

            newPosition += ((anc - _contentAnchor).Multiply(dim)).ToVector3(0);
            // The screen-size shift is scaled by the content anchor.
            screenDelta = screenDelta.Multiply(anc);
        }

        newPosition += new Vector3(screenDelta.x, screenDelta.y, 0);

        _t.position = newPosition;
        _isDirty = false;

        // Children are placed after our position is written, since they read _parent.position.
        UpdateChildren();
    }

    private void UpdateAsChild()
    {
        // For a child this reruns the parent's whole update, which positions this node again
        // through UpdateChildren.
        if (_isChild) { _parentRP.UpdateValues(); }
        else { UpdateAsParent(); }
    }

    private void UpdateChildren()
    {
        _children.Map(x => x.UpdateAsParent());
    }

    public void UpdateAllNodes()
    {
        // Child nodes return at once; their root's pass reaches them through UpdateChildren, so
        // each event runs one pass per root.
        if (_isChild) { return; }
        UpdateAsParent();
    }


    public void UpdateValues()
    {
        // When the parent sizes itself by its children, this node is placed first so its rect is
        // current, then the parent is recomputed to take that rect into its union, which places
        // this node again.
        if (_isChild && _parentRP._respectChildrenContent)
        {
            UpdateAsParent();
            UpdateAsChild();
        }
        else
        {
            UpdateAsParent();
        }
    }

    public string childrenDescription
    {
        get { return string.Format("Children: [{0}]", string.Join(", ", _children.MapArr(x => x.name))); }
    }

    private void AttachToParent()
    {
        if (_isChild)
        {
            if (IsParentAllowed(_parentRP))
            {
                _parentRP._children.Add(this);
            }
            else
            {
                FC.Debug.LogError("RelativePosition.AttachToParent: cyclic graphs are not allowed!");
                _parentObject = null;
            }
        }
    }
    private void DeatachFromParent()
    {
        if (_isChild) { _parentRP._children.Remove(this); }
    }

    private bool IsParentAllowed(RelativePosition p)
    {
        // Rejects the node itself and any node that is already below it in the tree, which would
        // create a cycle.
        return !this.Equals(p) && !DeepSearch(this, p);
    }

    /// <summary>
    /// Depth-first search of root's descendants; returns true as soon as node is found anywhere
    /// below root.
    /// </summary>
    private bool DeepSearch(RelativePosition root, RelativePosition node)
    {
        var ch = root._children;
        int count = ch.Count;

        if (count == 0) { return false; }

        for (int i = 0; i < count; i++)
        {
            if (ch[i].Equals(node)) { return true; }
            if (DeepSearch(ch[i], node)) { return true; }
        }

        return false;
    }
}
