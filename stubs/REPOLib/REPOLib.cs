// Stand-in for REPOLib: LevelContent with the private fields a mod fills, and Levels.RegisterLevel adding its level to the levels the game runs.
using System.Collections.Generic;
using UnityEngine;

namespace REPOLib.Objects.Sdk
{
    public class LevelContent : ScriptableObject
    {
#pragma warning disable CS0169, CS0649 // set by the mod through reflection, as REPOLib's serialized fields are
        private Level _level;
        private List<GameObject> _startRooms;
        private List<GameObject> _modulesNormal1;
        private List<GameObject> _modulesNormal2;
        private List<GameObject> _modulesNormal3;
        private List<GameObject> _modulesPassage1;
        private List<GameObject> _modulesPassage2;
        private List<GameObject> _modulesPassage3;
        private List<GameObject> _modulesDeadEnd1;
        private List<GameObject> _modulesDeadEnd2;
        private List<GameObject> _modulesDeadEnd3;
        private List<GameObject> _modulesExtraction1;
        private List<GameObject> _modulesExtraction2;
        private List<GameObject> _modulesExtraction3;
        private GameObject _connectObject;
        private GameObject _blockObject;
#pragma warning restore CS0169, CS0649

        public Level Level => _level;
    }
}

namespace REPOLib.Modules
{
    public static class Levels
    {
        public static readonly List<Level> RegisteredLevels = new List<Level>();

        /// <summary>
        /// Only the level is recorded in this stub, while REPOLib also registers the content's
        /// rooms and modules as network prefabs.
        /// </summary>
        public static void RegisterLevel(REPOLib.Objects.Sdk.LevelContent levelContent)
        {
            if (levelContent.Level != null && !RegisteredLevels.Contains(levelContent.Level))
            {
                RegisteredLevels.Add(levelContent.Level);
            }
        }
    }
}
