using EuroDesk.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace EuroDesk.Data.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(EuroDeskDbContext))]
    [Migration("20260820173958_InitialCreate")]
    public partial class InitialCreate : Migration
    {
    }
}
