/*
 * Validation contract: IsValidValue checks an object, and ErrorMessage gives message text.
 */
namespace SMU.Model
{
    public interface IIsValueValid
    {
        string ErrorMessage { get; }
        bool IsValidValue(object value);
    }
}
