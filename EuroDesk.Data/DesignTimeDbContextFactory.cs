/*
 * Builds an EuroDeskDbContext on a fixed local SQLite file, eurodesk-designtime.db, ignoring any
 * arguments passed in.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace EuroDesk.Data;

// Used by EF Core tooling only (not at runtime).
public class DesignTimeDbContextFactory : IDesignTimeDbContextFactory<EuroDeskDbContext>
{
    public EuroDeskDbContext CreateDbContext(string[] args)
    {
        var opts = new DbContextOptionsBuilder<EuroDeskDbContext>()
            .UseSqlite("Data Source=eurodesk-designtime.db")
            .Options;
        return new EuroDeskDbContext(opts);
    }
}
