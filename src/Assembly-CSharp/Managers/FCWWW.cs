/*
 * Runs as a coroutine the caller must start and wait on: it creates the request, puts it into the
 * caller's FCWWWResult at once, polls once per frame, and on a timeout writes the error and
 * disposes the request.
 */
using System.Collections;
using System.Diagnostics;
using UnityEngine;

// A WWW request with a connect timeout (nothing received yet) and a total timeout, both in seconds of wall clock.
public class FCWWW {
	public class FCWWWResult {
		public WWW www;
		public string error;
	}

	public IEnumerator Post( FCWWWResult result, string url, WWWForm form, byte[] bytes, float connectTimeout, float totalTimeout ) {
		WWW www;
		if ( form != null ) {
			www = new WWW( url, form );
		} else if ( bytes != null ) {
			www = new WWW( url, bytes );
		} else {
			www = new WWW( url );
		}
		result.www = www;
		result.error = null;
		Stopwatch clock = Stopwatch.StartNew();
		while ( !www.isDone ) {
			float elapsed = ( float )clock.Elapsed.TotalSeconds;
			// The connect limit applies only while progress is still zero or below: with limits 5
			// and 30, no data after 5 s fails, and a slow download fails at 30 s.
			if ( elapsed >= totalTimeout || ( elapsed >= connectTimeout && www.progress <= 0f ) ) {
				result.error = string.Format( "timeout after {0:F1}s: {1}", elapsed, url );
				FC.Debug.Log( "FCWWW: " + result.error );
				www.Dispose();
				yield break;
			}
			yield return null;
		}
		if ( !string.IsNullOrEmpty( www.error ) ) {
			result.error = www.error;
		}
	}
}
