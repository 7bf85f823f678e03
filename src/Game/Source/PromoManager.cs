/*
 * Plain data holders for promotions: a request listing promo ids and a timer recording when a
 * promo proxy started.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Debug = FC.Debug;


public class PromoRequest
{
    public List<string> _promoIds = new List<string>();
}


public class PromoTimer
{
    public string _promoProxyGuid;
    /// <summary>
    /// Stays -1 unless the two-argument constructor stamps it with local DateTime.Now ticks.
    /// </summary>
    public long _startTime = -1;
	public long _inactiveStartTime = -1;
	public bool _started;
	public string _seasonName;	// used for one-time promos
	public int _seasonCount = -1;	// used for one-time promos
	public DateTime _endTIme;

    public PromoTimer() { }
    public PromoTimer(string promoProxyGuid, bool started)
    {
        _promoProxyGuid = promoProxyGuid;
        _started = started;
        _startTime = DateTime.Now.Ticks;
    }
}
