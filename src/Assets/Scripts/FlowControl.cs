/// <summary>
/// Holds one public on-by-default flag for other code to read.
/// </summary>
public class FlowControl {
    
    public bool _enabled = true;
}
