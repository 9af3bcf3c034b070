/*
 * Text box whose Text is the value passed through BriralorControl, so typed text can fill a grid
 * placeholder; SetCurrentVal stores value.ToString().
 */
using System.Windows.Forms;

namespace Telvotia.Controls 
{
	public class BriralorTextBox : TextBox,BriralorControl
	{
        public string _strTag;

        public void setSpecialTag(string strTag)
        {
            _strTag = strTag;
        }
        public string GetSpecialTag()
        {
            return _strTag;
        }
        public object GetCurrentVal()
        {
            return this.Text;
        }
        public void SetCurrentVal(object value)
        {
            this.Text=value.ToString();
        }
        
	}
}
