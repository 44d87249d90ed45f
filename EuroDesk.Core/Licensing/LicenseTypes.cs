/*
 * Declares six licensing classes, each of them without members.
 */
namespace EuroDesk.Core.Licensing;

public class LicenseState { }
public class LicenseResult { }
public class ServerActivation { }
public class ServerValidation { }
public class StoredLicense { }
public class LicenseToken { }
