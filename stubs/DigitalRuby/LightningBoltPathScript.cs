// Stand-in for the Thunder & Lightning asset's LightningBoltPathScript (a renderer): a plain holder
// of the members the scripts set; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace DigitalRuby.ThunderAndLightning
{
    public class LightningBoltPathScript : MonoBehaviour
    {
        public Camera Camera { get; set; }
        public Color GlowTintColor { get; set; }
        public List<GameObject> LightningPath { get; set; }
    }
}
