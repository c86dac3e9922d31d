using Assets.Scripts.Helpers;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Tiles
{
    /// <summary>
    /// One push: the line's tiles from the entry side outward, the way they slide, and the entry
    /// marker at the far end.
    /// </summary>
    public class MoveTilesAction
    {
        public List<GameObject> tilesToMove;
        public GameObject oppositeEntryPoint;
        public Direction direction;
    }
}
