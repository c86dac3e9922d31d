/*
 * Pairs a world-space point with an integer tile index.
 */
using UnityEngine;

namespace Assets.Scripts.Tiles
{
    public class Position
    {
        public Vector3 position;
        public int tilePosition;
    }
}
