/*
 * Confirmation states for driver installs; Wait is 0 and so the default value.
 */
namespace BrariRo.Model.Driver
{
    public enum ConfirmationEnum
    {
        Wait,
        Yes
    }
}
