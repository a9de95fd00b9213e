namespace Briteto
{
    /// <summary>
    /// How a SplineWalker carries on at the end of its spline.
    /// </summary>
    public enum SplineWalkerMode
    {
        Once,       //Stops at the end
        Loop,       //Jumps back to the start
        PingPong    //Turns round and walks back, forever
    }
}
