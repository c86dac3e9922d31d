/*
 * Tile data: its kind, its role on the board, which of its four sides are open, and its current
 * and starting index.
 */
using Assets.Scripts.Helpers;
using UnityEngine;

namespace Assets.Scripts.Tiles
{
    public class TileBase : MonoBehaviour
    {
        public TileType type;
        public TileRole role;
        public bool NorthOpen; //UP
        public bool EastOpen;
        public bool SouthOpen; //Down
        public bool WestOpen;
        public int position;
        public int originalPosition;
    }
}
