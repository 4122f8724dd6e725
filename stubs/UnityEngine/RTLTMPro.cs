// Stand-in for the RTLTMPro package: RTLTextMeshPro keeps its text exactly as given (no Persian reshaping).
using TMPro;

namespace RTLTMPro
{
    public class RTLTextMeshPro : TextMeshProUGUI
    {
        public bool ForceFix { get; set; }
    }
}
