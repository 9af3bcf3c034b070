/*
 * Contract for input controls whose values fill grid query placeholders.
 */
namespace Telvotia.Controls
{
    public interface BriralorControl
    {
        string GetSpecialTag();
        object GetCurrentVal();
        void SetCurrentVal(object value);
    }
}
