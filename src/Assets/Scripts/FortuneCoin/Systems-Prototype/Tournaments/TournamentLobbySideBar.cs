/*
 * Drives the lobby's tournament side bar, which keeps two views, collapsed and expanded, each with
 * one node per tournament in a dictionary keyed by tournament key. Tournament updates from
 * TournamentDataManager build the nodes the first time. Later updates, only while the lobby is
 * showing, drop nodes for tournaments that disappeared and then refresh or add the rest.
 * ShowCollapsed and ShowExpanded start a coroutine that shrinks the outgoing view, slides the
 * panel to the chosen x position and slides the incoming nodes in; _locked refuses a new Show
 * until it ends. Hide slides the panel off screen, and Reset returns everything to the hidden,
 * inactive state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class TournamentLobbySideBar : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; nodes reach the bar through it to remove themselves or to lock it.
    /// </summary>
    public static TournamentLobbySideBar instance;

    public RectTransform _panel;
    public RectTransform _clickBlock;

    public CanvasGroup _expanded;
    public CanvasGroup _collapsed;

    public RectTransform _expandedContentPanel;
    public RectTransform _collapsedContentPanel;

    public RectTransform _expandedTitle;
    public RectTransform _collapsedTitle;

    public float _animTimeExpanded;
    public float _animTimeCollapsed;

    public float _xHidden;
    public float _xShownExpanded;
    public float _xShownCollapsed;

    public TournamentSideBarNode _collapsedPrefab;
    public TournamentSideBarNode _expandedPrefab;

    /// <summary>
    /// Both dictionaries hold the same keys: Populate adds to both, and DestroyNode and Clear
    /// remove from both.
    /// </summary>
    public Dictionary<string, TournamentSideBarNode> _collapsedList;
    public Dictionary<string, TournamentSideBarNode> _expandedList;

    public FCSoundClip _expandSound;
    public FCSoundClip _collapseSound;
    
    bool _isShown = false;
    bool _isPopulated = false;

    [HideInInspector] public bool _locked = false;

    DG.Tweening.Tweener _slideTweener;

    void Awake()
    {
        instance = this;
        _collapsedList = new Dictionary<string, TournamentSideBarNode>();
        _expandedList = new Dictionary<string, TournamentSideBarNode>();
        HideImmediate();
    }

    void Start()
    {
        TournamentDataManager.instance.TournamentsUpdated += TournamentsUpdated;
    }

    /// <summary>
    /// The first update builds the bar from scratch; later updates are ignored outside the lobby
    /// state and only patch the existing nodes.
    /// </summary>
    void TournamentsUpdated(Tournament[] tournaments)
    {
        if (!_isPopulated)
        {
            Populate(tournaments, true);
        }
        else
        {
            if (UiManager.instance.GetCurrentGameState() == GameState.Lobby)
            {
                UpdateTournaments(tournaments);
            }
        }
    }

    void UpdateTournaments(Tournament[] tournaments)
    {
        // Stale nodes are removed first, so UpdateList never sets data on a node whose tournament
        // is gone.
        CheckForOld(_collapsedContentPanel, _collapsedList, tournaments);
        CheckForOld(_expandedContentPanel, _expandedList, tournaments);

        UpdateList(_expandedList, tournaments);
        UpdateList(_collapsedList, tournaments);
    }

    void CheckForOld(RectTransform panel, Dictionary<string, TournamentSideBarNode> list, Tournament[] tournaments)
    {
        var nodes = panel.GetComponentsInChildren<TournamentSideBarNode>(true);

        foreach (var node in nodes)
        {
            if (node._data == null || !list.ContainsKey(node._data.key))
            {
                Destroy(node);
            }
            else
            {
                // found stays true only when no incoming tournament has this node's key; such a
                // node is removed from both views.
                bool found = true;
                foreach (var tourny in tournaments)
                {
                    if (tourny.key == node._data.key)
                    {
                        found = false;
                        break;
                    }
                }
                if (found)
                {
                    DestroyNode(node._data.key);
                }
            }
        }
    }

    void UpdateList(Dictionary<string, TournamentSideBarNode> list, Tournament[] tournaments)
    {
        if (tournaments != null)
        {
            foreach (var data in tournaments)
            {
                // Progressive tournaments never get nodes, so skipping them here keeps them from
                // triggering Populate below.
                if (data.IsProgressiveTournament())
                {
                    continue;
                }

                if (list.ContainsKey(data.key))
                {
                    var node = list[data.key];
                    node.SetData(data);
                }
                else
                {
                    // A tournament without a node makes Populate add the missing nodes without
                    // clearing the existing ones.
                    Populate(tournaments);
                    break;
                }
            }
        }
    }

    public void DestroyNode(string key)
    {
        if (_collapsedList.ContainsKey(key))
        {
            Destroy(_collapsedList[key].gameObject);
            _collapsedList.Remove(key);
        }
        
        if (_expandedList.ContainsKey(key))
        {
            Destroy(_expandedList[key].gameObject);
            _expandedList.Remove(key);
        }
    }

    public void Populate(Tournament[] tournaments, bool clear = false)
    {
        if (clear) Clear();

        for (int i = 0; i < tournaments.Length; i++)
        {
            if (tournaments[i].IsProgressiveTournament())
            {
                continue;
            }

            string key = tournaments[i].key;

            if (!_collapsedList.ContainsKey(key))
            {
                _collapsedList.Add(key, CreateNode(tournaments[i], _collapsedPrefab.gameObject, _collapsedContentPanel));
            }

            if (!_expandedList.ContainsKey(key))
            {
                _expandedList.Add(key, CreateNode(tournaments[i], _expandedPrefab.gameObject, _expandedContentPanel));
            }

            // Checked after adding, so the loop ends once four collapsed nodes exist. When four
            // already exist, only the first non-progressive tournament in the array can still gain
            // a node: a fifth tournament listed first is added, but one listed last is not.
            if (_collapsedList.Count >= 4) break;
        }
        
        // The first population also reveals the bar in collapsed form, if the game is in the lobby
        // and the bar is not yet shown.
        if (!_isShown && UiManager.instance.GetCurrentGameState() == GameState.Lobby)
        {
            ShowCollapsed(true);
        }

        _isPopulated = true;
    }

    private TournamentSideBarNode CreateNode(Tournament tournament, GameObject prefab, RectTransform panel)
    {
        // With worldPositionStays false, the node keeps the prefab's local position, rotation and
        // scale relative to the panel.
        var t = Instantiate(prefab.gameObject).GetComponent<RectTransform>();
        t.SetParent(panel, false);
        var node = t.GetComponent<TournamentSideBarNode>();
        node.SetData(tournament);

        return node;
    }

    public void Clear()
    {
        // collapsed
        foreach (var node in _collapsedList)
        {
            Destroy(node.Value.gameObject);
        }

        // expanded
        foreach (var node in _expandedList)
        {
            Destroy(node.Value.gameObject);
        }

        _collapsedList.Clear();
        _expandedList.Clear();

        // Clearing marks the bar as unpopulated, so the next tournament update rebuilds it with
        // Populate(tournaments, true).
        _isPopulated = false;
    }

    void GetUpdate()
    {
        UpdateTournaments(TournamentDataManager.instance._tournaments);
    }

    IEnumerator AnimateTransistion(CanvasGroup from, CanvasGroup to, RectTransform fromTitle, RectTransform toTitle, 
        RectTransform fromPanel, RectTransform toPanel, float panelPos, bool reverseNodeIn)
    {
        // The outgoing group stops taking input at once but keeps its alpha so its contents can
        // visibly shrink; its alpha drops only at the end.
        SetGroupActive(from, false);
        yield return 1; // allow inactive ui to collapse
        var fromList = fromPanel.GetComponentsInChildren<TournamentSideBarNode>(true);
        var toList = toPanel.GetComponentsInChildren<TournamentSideBarNode>(true);
        
        // Scaling x and y to zero while z stays at 1 shrinks the outgoing title and nodes over 0.4
        // seconds.
        Scale(fromTitle, new Vector3(0f, 0f, 1f), 0.4f, Ease.InOutCubic);
        
        if (fromList != null)
        {
            foreach(var node in fromList)
            {
                if (node == null) continue;
                Scale(node.GetComponent<RectTransform>(), new Vector3(0f, 0f, 1f), 0.4f, Ease.InOutCubic);
            }
        }
        
        // The incoming title starts growing 0.15 seconds into the shrink, so the two animations
        // overlap.
        yield return new WaitForSeconds(0.15f);
        Scale(toTitle, Vector3.one, 0.5f, Ease.InOutExpo);

        // Incoming nodes are reset to full size with their backgrounds parked at _xHidden, so they
        // can slide in from there.
        foreach (var node in toList)
        {
            if (node == null) continue;
            node.transform.localScale = Vector3.one;
            var rt = node._bgImage.GetComponent<RectTransform>();
            rt.anchoredPosition = new Vector2(_xHidden, rt.anchoredPosition.y);
        }

        to.alpha = 1f;
        Slide(_panel, panelPos, _animTimeExpanded, Ease.InOutExpo);

        // Node slide-ins start 0.35 seconds before the panel slide ends; with _animTimeExpanded at
        // 0.8 they begin after 0.45 seconds.
        yield return new WaitForSeconds(_animTimeExpanded - 0.35f);

        if (toList != null)
        {
            // Expanding slides nodes in from the last to the first, and collapsing from the first
            // to the last; each node starts 0.05 seconds after the previous one.
            if (reverseNodeIn)
            {
                for (int i = toList.Length - 1; i >= 0; i--)
                {
                    if(toList[i] != null)
                    {
                        var rt = toList[i]._bgImage.GetComponent<RectTransform>();
                        Slide(rt, 0f, 0.4f, Ease.OutExpo);
                        yield return new WaitForSeconds(0.05f);
                    }
                }
            }
            else
            {
                for (int i = 0; i < toList.Length; i++)
                {
                    if(toList[i] != null)
                    {
                        var rt = toList[i]._bgImage.GetComponent<RectTransform>();
                        Slide(rt, 0f, 0.4f, Ease.OutExpo);
                        yield return new WaitForSeconds(0.05f);
                    }
                }
            }
        }
        
        // Only now does the outgoing group fade to zero alpha and the incoming one take input;
        // clearing _locked lets the next Show call start a transition.
        SetGroupActive(from, false, true);
        SetGroupActive(to, true);
        _locked = false;
    }

    private void SetGroupActive(CanvasGroup group, bool active, bool doAlpha = false)
    {
        if(doAlpha)
        {
            group.alpha =  active ? 1 : 0;
        }

        group.interactable = active;
        group.blocksRaycasts = active;
    }

    public void ShowExpanded(bool force = true)
    {
        if (_locked) return;
        _locked = true;

        // GetUpdate refreshes the nodes from the manager's current tournaments before animating.
        _panel.gameObject.SetActive(true);
        GetUpdate();

        // The sound plays only when switching an already visible bar, not when it first appears.
        if (_isShown)
        {
            AudioPlayer.instance.PlaySoundEffect(_expandSound);
        }
        StartCoroutine(AnimateTransistion(_collapsed, _expanded, _collapsedTitle, 
            _expandedTitle, _collapsedContentPanel, _expandedContentPanel, _xShownExpanded, true));

        _isShown = true;

        // The click block is active only while the bar is expanded; ShowCollapsed and Reset
        // deactivate it.
        _clickBlock.gameObject.SetActive(true);
    }

    public void ShowCollapsed(bool force = true)
    {
        if (_locked) return;
        _locked = true;
        
        _panel.gameObject.SetActive(true);
        GetUpdate();

        // With no tournaments, nothing animates and the lock is released at once.
        if (TournamentDataManager.instance._tournaments != null && TournamentDataManager.instance._tournaments.Length > 0)
        {
            if (_isShown)
            {
                AudioPlayer.instance.PlaySoundEffect(_collapseSound);
            }

            StartCoroutine(AnimateTransistion(_expanded, _collapsed, _expandedTitle,
                _collapsedTitle, _expandedContentPanel, _collapsedContentPanel, _xShownCollapsed, false));

            _isShown = true;
        }
        else
        {
            _locked = false;
        }

        _clickBlock.gameObject.SetActive(false);
    }

    bool Slide(RectTransform t, float to, float animTime, Ease easeType, System.Action onComplete = null)
    {
        // finish the panel tween that is still running
        if (t == _panel && _slideTweener != null)
        {
            // Completing jumps the unfinished panel tween to its end before the new one starts, so
            // two tweens never drive the panel position at once.
            _slideTweener.Complete();
        }

        var tweener = DOTween.To(() => t.anchoredPosition, x => t.anchoredPosition = x, new Vector2(to, t.anchoredPosition.y), animTime)
            .SetEase(easeType)
            .OnComplete(() =>
            {
                if (onComplete != null)
                {
                    onComplete();
                }

                // Every slide, whether of the panel or of a node, hides the bar when it finishes
                // if the UI is in the slot machine state.
                if (UiManager.instance._state == UiState.SlotMachine)
                {
                    HideImmediate();
                }
            });

        if (t == _panel)
        {
            _slideTweener = tweener;
        }

        return true;
    }

    void Scale(RectTransform rt, Vector3 to, float animTime, Ease easeType, System.Action onComplete = null)
    {
        DOTween.To(() => rt.localScale, x => rt.localScale = x, to, animTime)
            .SetEase(easeType)
            .OnComplete(() =>
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            });
    }

    public void Hide(bool force = true, System.Action onComplete = null)
    {
        // Casting HideImmediate to Action lets + combine it with onComplete, and a null onComplete
        // leaves only HideImmediate. After the slide, Reset runs first and then the caller's
        // callback.
        bool alreadySliding = Slide(_panel, _xHidden, _animTimeExpanded, Ease.InOutCubic, (System.Action)HideImmediate + onComplete);

        if (force && !alreadySliding)
        {
            HideImmediate();

            if (onComplete != null)
            {
                onComplete();
            }
        }
    }

    public void HideImmediate()
    {
        Reset();
    }

    /// <summary>
    /// Puts the bar in its hidden rest state: both groups transparent and non-interactive, the
    /// panel at _xHidden, flags cleared, and the panel and click block inactive. Awake runs this so
    /// the bar starts hidden.
    /// </summary>
    public void Reset()
    {
        SetGroupActive(_collapsed, false, true);
        SetGroupActive(_expanded, false, true);
        _panel.anchoredPosition = new Vector2(_xHidden, _panel.anchoredPosition.y);

        _isShown = false;
        _locked = false;
        _panel.gameObject.SetActive(false);
        _clickBlock.gameObject.SetActive(false);
    }
}
