using UnityEngine;

public class DeviceGuidConflictDialog : FullScreenWindow
{
    public static DeviceGuidConflictDialog instance;
    private bool _registering;

    public override void Awake()
    {
        instance = this;
        base.Awake();
    }

    protected override bool Advance()
    {
        // override fsw to get rid of the advance ability
        return true;
    }

    public override void Start()
    {
        _registering = false;
        base.Start();
        DoneLoading();
    }

    public void Retry()
    {
        // Repeat taps are ignored while a registration is pending. The flag is never cleared here,
        // so each dialog instance starts only one RegisterGuid call.
        if (!_registering)
        {
            _registering = true;
            RemoteSaves.instance.RegisterGuid(OnDoneRegistering);
        }
    }

    private void OnDoneRegistering()
    {
        // register success - go back to splash dialog now
        Hide(true);
    }
}
