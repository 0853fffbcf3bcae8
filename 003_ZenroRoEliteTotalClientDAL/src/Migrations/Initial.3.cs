using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZenroRo.Elite.TotalClient.DAL.Migrations
{
    /// <inheritdoc />
    public partial class Initial : Migration
    {
    }
}
