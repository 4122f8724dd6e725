// Stand-in for Unity's Animator: keeps its parameters and the state last played; no clips run.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string stateName;

        public bool IsName(string name)
        {
            return stateName != null && (name == stateName || name.EndsWith("." + stateName));
        }
    }

    public class Animator : Behaviour
    {
        private static uint[] _crcTable;

        [System.NonSerialized] private readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        [System.NonSerialized] private string _stateName;

        public float speed { get; set; } = 1f;

        public static int StringToHash(string name)
        {
            if (_crcTable == null)
            {
                uint[] table = new uint[256];
                for (uint i = 0; i < 256; i++)
                {
                    uint c = i;
                    for (int k = 0; k < 8; k++)
                    {
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    }
                    table[i] = c;
                }
                _crcTable = table;
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name))
            {
                crc = _crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return (int)(crc ^ 0xFFFFFFFFu);
        }

        public void SetBool(string name, bool value) => _bools[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => _bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => _bools.TryGetValue(id, out bool value) && value;

        // A trigger stays set (GetBool reads it) until reset, since no transition consumes it.
        public void SetTrigger(string name) => SetBool(name, true);
        public void SetTrigger(int id) => SetBool(id, true);
        public void ResetTrigger(string name) => SetBool(name, false);
        public void ResetTrigger(int id) => SetBool(id, false);

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            _stateName = stateName;
        }

        public void Update(float deltaTime)
        {
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { stateName = _stateName };
        }
    }
}
