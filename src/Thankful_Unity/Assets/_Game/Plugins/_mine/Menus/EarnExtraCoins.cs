/*
 * Full-screen window that builds its child dialogs from prefabs in Awake, stacks them vertically
 * under _childParent, and keeps their buttons disabled until AfterShow enables every one.
 */
using UnityEngine;
using System.Collections.Generic;

public class EarnExtraCoins : FullScreenWindow
{

    public ChildDialog[] _childPrefabs;

    public Transform _childParent;

    private List<ChildDialog> _children = new List<ChildDialog>();

    public override void Awake()
    {
        base.Awake();
        for (int i = 0; i < _childPrefabs.Length; i++)
        {
            ChildDialog child = _childPrefabs[i];
            ChildDialog childObj = (ChildDialog)Object.Instantiate(child);
            _children.Add(childObj);
            childObj._parent = this;
            childObj.transform.parent = _childParent;
            // Each child sits 250 units above the previous one in local space: index 0 at y 0,
            // index 2 at y 500.
            childObj.transform.localPosition = new Vector3(0, i * 250f, 0);
            childObj.SetButtonStatus(false);
        }
    }

    public override void Start()
    {
        base.Start();
        DoneLoading();
    }

    protected override void AfterShow()
    {
        base.AfterShow();
        foreach (ChildDialog child in _children)
        {
            child.SetButtonStatus(true);
        }
    }
}
