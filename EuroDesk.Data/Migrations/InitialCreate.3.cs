#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using EuroDesk.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace EuroDesk.Data.Migrations
{
    public partial class InitialCreate : Migration
    {
    }
}
