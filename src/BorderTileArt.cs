namespace Briteto
{
    /// <summary>
    /// Border art that adds no behaviour to BaseTileArt.
    /// </summary>
    public class BorderTileArt : BaseTileArt
    {
        private void Start()
        {
            /* Empty for placeholder */
        }

        private void Update()
        {
            /* Empty for placeholder */
        }
    }
}
