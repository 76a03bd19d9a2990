/*
 * Holds one netrc entry: a machine with its login and password, or a default entry with an empty
 * machine. Login and password stay settable so the parser can fill them in later.
 */
namespace Peldera.SourceResolver.Infrastructure.NetRc;

public sealed record NetRcCredential(string Machine, string Login, string Password)
{
    public string Machine { get; init; } = Machine;
    public bool IsDefault { get; } = false;
    public string Login { get; set; } = Login;
    public string Password { get; set; } = Password;

    public NetRcCredential(bool isDefault, string login, string password) : this(string.Empty, login , password)
    {
        this.IsDefault = isDefault;
    }

    public NetRcCredential(string machine) : this(machine, string.Empty, string.Empty)
    {
        Machine = machine;
    }

    /// <summary>
    /// A default entry never passes this check because its machine is empty.
    /// </summary>
    public bool HasFieldsSet()
    {
        return !string.IsNullOrWhiteSpace(Machine) &&
               !string.IsNullOrWhiteSpace(Login) &&
               !string.IsNullOrWhiteSpace(Password);
    }
}
