// Stand-in for the Supersonic SDK's SupersonicError and SupersonicPlacement (the real SDK can't be had
// here): an error's code and description, and the placement whose reward an ad gave.
public class SupersonicError
{
    readonly int code;
    readonly string description;

    public SupersonicError(int code, string description)
    {
        this.code = code;
        this.description = description;
    }

    public int getErrorCode() { return code; }
    public string getDescription() { return description; }
}

public class SupersonicPlacement
{
    readonly string placementName;
    readonly string rewardName;
    readonly int rewardAmount;

    public SupersonicPlacement(string placementName, string rewardName, int rewardAmount)
    {
        this.placementName = placementName;
        this.rewardName = rewardName;
        this.rewardAmount = rewardAmount;
    }

    public override string ToString() { return placementName + ": " + rewardAmount + " " + rewardName; }
}
