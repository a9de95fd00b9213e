/*
 * Serializable holder for a message to display, with heading, body, optional image and link
 * fields; id defaults to -1.
 */
using System;
using UnityEngine;

namespace Briteto
{
    [Serializable]
    public class TorusMessage
    {
        public int id = -1;
        public string heading;
        public string body;
        public string imageUrl;
        public Texture2D image;
        public string url;
        public string data;
    }
}
