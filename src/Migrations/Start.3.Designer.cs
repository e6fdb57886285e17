using BellaLin.Quavovio.EfSqLiteDataProvider.Context;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace BellaLin.Quavovio.EfSqLiteDataProvider.Migrations;

[DbContext(typeof(BcsSqLiteDataContext))]
[Migration("20240520081959_Start")]
public partial class Start
{
}
