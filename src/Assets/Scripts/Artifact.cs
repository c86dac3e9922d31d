using System;
using UnityEngine;

namespace Assets.Scripts
{
    /// <summary>
    /// An artifact placed on the board. A null model uses GameController's default artifact prefab.
    /// </summary>
    [Serializable]
    public class Artifact
    {
        public string name;
        public GameObject model;
    }
}
