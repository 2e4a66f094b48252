// Stands in for the licence server: it grants no licence to anyone.
namespace NoiseStudioCloud;

public static class LicenseServer
{
    public static IResult Answer() => Results.Json(new { error = "licence refused" }, statusCode: StatusCodes.Status403Forbidden);
}
