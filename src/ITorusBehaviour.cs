namespace Briteto
{
    /// <summary>
    /// Anything TorusBehaviourManager drives: the three update calls it forwards each frame, and a
    /// pause state it checks first (a paused object stays registered but gets no calls).
    /// </summary>
    public interface ITorusBehaviour
    {
        #region Update, FixedUpdate and LateUpdate
        void UpdateScript();
        void FixedUpdateScript();
        void LateUpdateScript();
        #endregion

        #region Pause
        void SetPaused(bool isPause, int pauseType);
        bool IsPaused();
        #endregion
    }
}
