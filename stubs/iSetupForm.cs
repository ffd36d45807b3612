// Stand-in for the host framework's settings window type (UT.CommonUtility.iSetupForm).
using System.Windows.Forms;

namespace UT.CommonUtility
{
    public interface iSetupForm
    {
        DialogResult ShowDialog();
    }//end interface iSetupForm
}//end namespace UT.CommonUtility
