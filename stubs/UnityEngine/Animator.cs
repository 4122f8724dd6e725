// Stand-in for Unity's Animator: keeps the state last played; no clips run, so parameters and triggers change nothing.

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
        [System.NonSerialized] private string _stateName;

        // Parameters are not kept, so any id that stays the same for a name serves.
        public static int StringToHash(string name) => name.GetHashCode();

        public void SetBool(string name, bool value) { }
        public void SetTrigger(string name) { }
        public void SetTrigger(int id) { }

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
