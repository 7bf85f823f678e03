/*
 * Builds a fixed, ordered list of weighted prize picks for a selection screen before any pick is
 * made. The constructor reads the last bet and parses a four-line comma-separated text into
 * prizes, a weighted shuffle bag of prize indices and a table of pick counts. It then looks up how
 * many picks to make from the current free-spins payline count and draws that many indices,
 * summing their prize values into _totalWinnings. ParseWeightsFile must run before
 * CalculateTotalSpins, which reads the table it fills.
 */
using UnityEngine;
using URandom;
public class LightsWheelSelectionModel
{
    public ShuffleBagCollection<int> _prizeWeights;
    public LightSelectionPrizeData[] _prizes;
    public int[] _selectionOrder;
    public int[] _winningSelections; // this is the absolute order selections must be made
    public float _totalWinnings;
    public int[] _spinsToBonusCount;

    private float _lastBetAmount;

    public LightsWheelSelectionModel(string weights)
    {
        _lastBetAmount = (float)SlotMachine.instance._model._lastBetAmount;
        ParseWeightsFile(weights);
        int totalSpins = CalculateTotalSpins();
        _winningSelections = new int[totalSpins];
        for (int i = 0; i < totalSpins; i++)
        {
            // Next returns an index into _prizes, because ParseWeightsFile added each prize's
            // position to the bag with that prize's weight.
            int nextIndex = _prizeWeights.Next();
            _winningSelections[i] = nextIndex;
            float winnings = _prizes[nextIndex]._value;
            _totalWinnings += winnings;
        }
    }

    private void ParseWeightsFile(string data)
    {
        if (string.IsNullOrEmpty(data))
        {
            return;
        }
        // The lines must come in this order: values, weights, types, then pick counts.
        // RemoveEmptyEntries drops blank lines, so a blank line does not shift that order.
        string[] lines = data.Split(HelperMethods.SPLIT_NEWLINES, System.StringSplitOptions.RemoveEmptyEntries);

        string[] valueLine = lines[0].Split(',');
        string[] weightLine = lines[1].Split(',');
        string[] typeLine = lines[2].Split(',');
        string[] bonusCountLine = lines[3].Split(',');

        int numberOfPrizes = valueLine.Length;
        _prizeWeights = new ShuffleBagCollection<int>(0, Brain.instance._rnd._rand);
        _prizes = new LightSelectionPrizeData[numberOfPrizes];
        for (int i = 0; i < numberOfPrizes; i++)
        {
            int value = int.Parse(valueLine[i]);
            // Base values are scaled against the last bet over 30. For example, a bet of 300 and a
            // value of 15 gives 300 * 15 / 30 = 150.
            float actualValue = _lastBetAmount * (value / 30f);
            int weight = int.Parse(weightLine[i]);
            string type = typeLine[i];
            _prizes[i] = new LightSelectionPrizeData(type, actualValue);
            _prizes[i]._baseValue = value;
            _prizes[i]._weight = weight;
            // The bag holds prize indices rather than prize objects, with weights taken from the
            // matching column of the weight line.
            _prizeWeights.Add(i, weight);
        }

        int length = bonusCountLine.Length;
        _spinsToBonusCount = new int[length];
        for (int b = 0; b < length; b++)
        {
            _spinsToBonusCount[b] = int.Parse(bonusCountLine[b]);
        }
    }

    private int CalculateTotalSpins()
    {
        // Defaults to one pick, so an index outside the table still gives a single pick after the
        // error is logged. For a table of "1,2,3" and a payline count of 2, the result is 3 picks.
        int count = 1;
        int index = SlotMachine.instance._model._currentSpinResultSummary._freeSpinsPaylines[0]._count;
        if (index > _spinsToBonusCount.Length - 1 || index < 0)
        {
            //The server would never grant this combination, but who knows what might happen in the cloud at some point
            FC.Debug.LogError("LightsWheelSelectionModel: Somehow we trying to do the selection screen with " + index + "free spins??");
        }
        else
        {
            count = _spinsToBonusCount[index];
        }
        return count;
    }

    public class LightSelectionPrizeData
    {
        public string _type;
        public float _value;
        public float _baseValue;
        public int _weight;

        public LightSelectionPrizeData(string type, float value)
        {
            _type = type;
            _value = value;
        }
    }
}
