using UnityEngine;

namespace Briteto
{
    /// <summary>
    /// Empty behaviour.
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
