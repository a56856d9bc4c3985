/*
 * An email and password pair held as plain string properties.
 */
namespace Dental.Utils.SuiteAPI.Models;

public class UserCredentialsV1
{
    public string Email    { get; set; }
    public string Password { get; set; }
}
