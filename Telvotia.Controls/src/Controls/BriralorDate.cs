/*
 * Internal DateTimePicker that gives its date as yyyyMMdd text and carries a tag string through
 * the BriralorControl contract.
 */
using System;
using System.Windows.Forms;

namespace Telvotia.Controls
{
    class BriralorDate : DateTimePicker, BriralorControl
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
        /// <summary>
        /// Accepts only a boxed DateTime. Anything else, including the yyyyMMdd string
        /// GetCurrentVal returns, fails the cast and is logged, and Value stays unchanged.
        /// </summary>
        public void SetCurrentVal(object value)
        {
            try
            {
                this.Value = (DateTime)value;
            }
            catch(Exception err)
            {
                BriralorLog.getInstance().LogError("błąd przypisywania wartości na kontrolce do daty "+err.Message);
            }
        }
    }
}
