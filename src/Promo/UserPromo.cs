/*
 * Plain data holder for a user's promo state: timers split into inactive, active and viewed lists,
 * plus a promo id to force and version numbers.
 */
using UnityEngine;
using System.Collections.Generic;

public class UserPromo
{
    public List<PromoTimer> _inactivePromos = new List<PromoTimer>();
    public List<PromoTimer> _activePromos = new List<PromoTimer>();
    public List<PromoTimer> _viewedPromos = new List<PromoTimer>();
    public string _promoToForceShow = string.Empty;
    public bool _modified;
    public int _promoApiVersion;
    public int _releaseVersion;
}
