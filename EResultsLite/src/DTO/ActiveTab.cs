/*
 * The main tabs of the window whose selection is published to the views.
 */
namespace EResultsLite.DTO
{
    public enum ActiveTab
    {
        Result,
        Start,
        Course,
        PersonRegister
    }
}
