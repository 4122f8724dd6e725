// Stand-in for the RTLTMPro package: RTLTextMeshPro keeps its text exactly as given (no Persian reshaping).
using TMPro;

namespace RTLTMPro
{
    public class RTLTextMeshPro : TextMeshProUGUI
    {
        [UnityEngine.SerializeField] private bool _forceFix;

        public bool ForceFix
        {
            get => _forceFix;
            set => _forceFix = value;
        }
    }
}
