/*
 * Holds the callbacks one source registers for a download; the constructor fills every slot with a
 * no-op and the success default returns true, so any slot can be invoked without a null check.
 */
using System;

public class DownloadRequestCallbackGroup
{
	public Action<DownloadRequest> _startedDownloadCb;
	public Func<DownloadRequest, bool> _successCb;
	public Action<DownloadRequest> _assetBundleLoadedCb;
	public Action<DownloadRequest> _errorCb;
	public Action<int> _statusCb;

	public DownloadRequestCallbackGroup() {
		_startedDownloadCb = DummyCallback;
		_successCb = DummyCallbackSuccess;
		_assetBundleLoadedCb = DummyCallback;
		_errorCb = DummyCallback;
		_statusCb = DummyCallback;
	}

	void DummyCallback(DownloadRequest req)
	{
	}

	void DummyCallback(int i)
	{
	}

	bool DummyCallbackSuccess(DownloadRequest req)
	{
		return true;
	}
}
