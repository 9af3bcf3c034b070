/*
 * DateTimePicker that gives its date as yyyyMMdd text and accepts that same text back in
 * SetCurrentVal, so its value round-trips through strings.
 */
using System;
using System.Windows.Forms;

namespace Telvotia.Controls
{
    public class BriralorDateTimePicker : DateTimePicker, BriralorControl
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
            return this.Value.ToString("yyyyMMdd");
        }
        public void SetCurrentVal(object value)
        {
            try
            {
                // A yyyyMMdd string gets dashes inserted at positions 4 and 7, so YYYYMMDD becomes
                // YYYY-MMDD and then YYYY-MM-DD, which DateTime.Parse reads. A string too short
                // for the inserts throws and is logged, as is an object that is not a DateTime.
                if (value.GetType().ToString() == "System.String")
                {
                    string strTemp = value.ToString().Insert(4, "-");
                    strTemp = strTemp.Insert(7, "-");
                    this.Value = DateTime.Parse(strTemp);
                }
                else
                {
                    this.Value = (DateTime)value;
                }
            }
            catch (Exception e)
            {
                BriralorLog.getInstance().LogError("Error in SetCurrentVal for DateTimePicker " + value.ToString() + e.Message);
            }

        }

    }
}
