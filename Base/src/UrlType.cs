/*
 * Kinds of URL; the values 4 to 7 are not assigned.
 */
namespace Base
{
    public enum UrlType
    {
        SurveyHistory = 1,

        EventHistory = 2,

        UserHomePage = 3,

        ChangeEmail = 8,

        ChangePassword = 9,

        ManageAccount = 10,

        DeleteAccount = 11
    }
}
