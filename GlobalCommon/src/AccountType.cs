/*
 * Lists seven account categories as named integer values starting at zero.
 */
namespace GlobalCommon
{
    public enum AccountType
    {
        AcademicAdmins,
        Teachers,
        Students,
        ProAdmins,
        Managers,
        
        Employees,

        Personal,
    }
}
