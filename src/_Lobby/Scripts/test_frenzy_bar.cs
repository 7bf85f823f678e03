using UnityEngine;

public class test_frenzy_bar : MonoBehaviour
{
    private float _percent;
    public FrenzyBar _frenzyBar;

	void Update()
    {
		if(Input.GetKeyDown("i"))
        {
            _percent = 0;
            _frenzyBar.AnimateToPercent(_percent);
        }

        if(Input.GetKeyDown("o"))
        {
            // The value can grow past 1. AnimateToPercent clamps it and ignores repeated requests
            // when the bar is already full.
            _percent += 0.1f;
            _frenzyBar.AnimateToPercent(_percent);
        }

        if(Input.GetKeyDown("p"))
        {
            _frenzyBar.ResetAnimation();
            _percent = 1;
            _frenzyBar.AnimateToPercent(_percent);
        }

        if(Input.GetKeyDown("u"))
        {
            _frenzyBar.AnimateToCenter();
        }
    }
}
