using UnityEngine;

namespace Briteto
{
    /// <summary>
    /// Empty behaviour; the screens add it as a bare coroutine host, as Unity adds no MonoBehaviour itself.
    /// </summary>
    public class TorusDebugging : MonoBehaviour
    {
        // Use this for initialization
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }
    }
}
