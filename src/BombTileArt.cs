/*
 * Holds an explosion object and a highlight object and adds no behaviour of its own.
 */
using UnityEngine;

namespace Briteto
{
    public class BombTileArt : BaseTileArt
    {
        public GameObject ExplosionObject;
        public GameObject HighlightObject;
    }
}
