/*
 * Reads dealer, login, vehicle and settings data through Entity Framework Core. Most reads use raw
 * SQL mapped onto keyless entity classes. In the model setup, Vehicle reads from a view and
 * WholesaleVehicle from a fixed join query, so both sets are read-only projections. The query
 * methods then filter, order and shape the results for callers. The raw-SQL reads use
 * AsNoTracking, and GetModelLineIDs, GetIDPSettingsFromSQL and GetBrand run synchronously.
 */
using Microsoft.EntityFrameworkCore;
using Serilog;

namespace Precision.WbdoLauncher.Data;

internal class LocalDataContext : DbContext
{
  private readonly ILogger log;

  public LocalDataContext(DbContextOptions<LocalDataContext> options)
      : base(options)
  {
    log = Log.ForContext<LocalDataContext>();
  }
  public virtual DbSet<DealerLogin> DealerLogins { get; set; }
  public virtual DbSet<Dealer> Dealers { get; set; }
  DbSet<Vehicle> Vehicles { get; set; }
  DbSet<WholesaleVehicle> WholesaleVehicles { get; set; }

  protected override void OnModelCreating(ModelBuilder modelBuilder)
  {
    base.OnModelCreating(modelBuilder);

    // Vehicle rows come from the Vehicle view and have no key, so EF Core only reads them and
    // never tracks or saves them.
    modelBuilder.Entity<Vehicle>()
        .ToView("Vehicle")
        .HasNoKey();

    modelBuilder.Entity<Dealer>()
        .HasNoKey();

    modelBuilder.Entity<DealerLogin>()
        .HasNoKey();

    modelBuilder.Entity<IDPSettings>()
        .HasNoKey();

    modelBuilder.Entity<WholesaleVehicle>(entity =>
    {
      entity.HasNoKey();

      // Each row is one Vehicle inner-joined to Vehicle_OTD on VehicleKey. A vehicle with no
      // Vehicle_OTD row is left out, and one with several such rows appears once per row.
      entity.ToQuery(() => Set<WholesaleVehicle>().FromSqlRaw(@"SELECT v.Name AS VehicleName, o.WholesaleVehicleName, v.Brand
                    FROM Vehicle v
                    JOIN Vehicle_OTD o ON v.VehicleKey = o.VehicleKey"));
    });
  }
  
  /// <summary>
  /// ROW_NUMBER keeps one row per DealerID, the one with the alphabetically first DivisionCode; a
  /// dealer listed under 'L' and 'F' keeps 'F'. Rows are then ordered with other division codes
  /// first (0), then F, L and C, and by DealerName within each group.
  /// </summary>
  public async Task<Dealer[]> LoadActiveDealers()
  {
    return await Dealers.FromSqlRaw(
        /*lang=sql*/ @"
            ;WITH NumberedDealers AS (
                SELECT [DealerID], [DealerCode], [DealerName], [DivisionCode], [Country], 
			            ROW_NUMBER() OVER (PARTITION BY DealerID ORDER BY DivisionCode ASC) AS rn
                FROM [Precision_App_Config].[dbo].[vwActiveDealerCodes]
            )
            SELECT [DealerID], [DealerCode], [DealerName], [DivisionCode], [Country]
            FROM NumberedDealers
            WHERE rn = 1
            ORDER BY
            CASE DivisionCode
            WHEN 'F' THEN 1
            WHEN 'L' THEN 2
            WHEN 'C' THEN 3
            ELSE 0
            END, DealerName
            ;")
            .AsNoTracking()
            .ToArrayAsync();
  }

  /// <summary>
  /// Reads the join defined in OnModelCreating, sorted by WholesaleVehicleName in the database.
  /// </summary>
  public async Task<WholesaleVehicle[]> LoadWholesaleVehicles()
  {
    return await this
        .WholesaleVehicles
        .OrderBy(x => x.WholesaleVehicleName)
        .ToArrayAsync();
  }

  public async Task<DealerLogin?> GetDealerLoginAsync(string dealerCode)
  {
    return await DealerLogins
        .FromSqlRaw(
            /*lang=sql*/ @"SELECT d.DealerID, c.DealerCode, d.UserName, d.Password, d.PasswordExpired
                    FROM vwActiveDealerCodes c
                    JOIN Dealer d ON c.DealerID = d.DealerID
                    WHERE DealerCode = @p0", dealerCode)
        .AsNoTracking()
        .FirstOrDefaultAsync();
  }

  /// <summary>
  /// All vehicles with this name are returned, ordered by VehicleKey descending as strings. Brand
  /// comes from the first of them, the highest key, so both the model line IDs and the brand follow
  /// that order. No match gives an empty array and an empty brand.
  /// </summary>
  public string[] GetModelLineIDs(string vehicleName, out string brand)
  {
    var result = Vehicles
        .Where(x => x.VehicleName == vehicleName)
        .OrderByDescending(x => x.VehicleKey)
        .ToArray();

    brand = result.FirstOrDefault()?.Brand ?? string.Empty;

    return result
        .Select(x => x.ModelLineId)
        .ToArray();
  }

  /// <summary>
  /// Where the IDP sheet is and which of its columns to read (see GoogleFactory).
  /// </summary>
  public IDPSettings[] GetIDPSettingsFromSQL()
  {
    // Returns only the Property/Value rows stored for the app name WbdoLauncher.
    return Set<IDPSettings>()
        .FromSqlRaw(/*lang=sql*/ "SELECT AppName, Property, Value FROM IDP_Settings WHERE AppName = @p0", "WbdoLauncher")
        .AsNoTracking()
        .ToArray();
  }

  public string GetBrand(string vehicle)
  {
    // Matches either the vehicle name or the wholesale name, using the same @p0 for both. The
    // column is aliased to value because SqlQueryRaw of a scalar reads a column of that name. The
    // query has no ORDER BY, so with several matches the row returned is not fixed.
    return Database.SqlQueryRaw<string>(/*lang=sql*/ @"
                SELECT Brand AS value FROM Vehicle v 
                JOIN Vehicle_OTD o ON v.VehicleKey = o.VehicleKey
                WHERE v.Name = @p0 OR o.WholesaleVehicleName = @p0", vehicle).FirstOrDefault()!;
  }
}

#nullable disable
internal class Dealer
{
  public int DealerID { get; set; }
  public string DealerName { get; set; } = string.Empty;
  [System.ComponentModel.DataAnnotations.Key]
  public string DealerCode { get; set; } = string.Empty;
  public string DivisionCode { get; set; } = string.Empty;
  public string Country { get; set; } = string.Empty;
}
#nullable restore

[System.ComponentModel.DataAnnotations.Schema.Table("IDP_Settings")]
internal class IDPSettings
{
  public string AppName { get; set; }
  public string Property { get; set; }
  public string Value { get; set; }
}

#nullable disable
internal class DealerLogin
{
  public int DealerID { get; set; }
  public string DealerCode { get; set; } = string.Empty;
  public string UserName { get; set; } = string.Empty;
  public string Password { get; set; } = string.Empty;
  public bool PasswordExpired { get; set; }
}

internal class Vehicle
{
  [System.ComponentModel.DataAnnotations.Schema.Column("Name")]
  public string VehicleName { get; set; } = string.Empty;
  public string ModelLineId { get; set; } = string.Empty;
  [System.ComponentModel.DataAnnotations.Key]
  public string VehicleKey { get; set; } = string.Empty;
  public string Brand { get; set; } = string.Empty;
}

internal class WholesaleVehicle
{
  public string VehicleName { get; set; } = string.Empty;
  public string WholesaleVehicleName { get; set; } = string.Empty;
  public string Brand { get; set; } = string.Empty;
}
#nullable restore
