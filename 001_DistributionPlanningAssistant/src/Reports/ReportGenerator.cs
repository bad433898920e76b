/*
 * Builds two Excel reports from the model's routes that are built but not yet reported: one row
 * per delivery stop for one file, and one row per cross-dock consignment for the other.
 * GenerateReport walks each route's stops, fills the two record lists through CreateChiliRecord
 * and CreateFreshRecord, marks each route as reported, and then calls SaveToExcelFiles. While it
 * runs, it keeps a city-to-routes map that CreateFreshRecord reads to label each consignment with
 * a route count. The static createExcelFile helper turns a DataTable into a formatted workbook and
 * saves it.
 */
using ClosedXML.Excel;
using DistributionPlanningAssistant.Model.Model;
using DistributionPlanningAssistant.Model.Session;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Exception = System.Exception;

namespace DistributionPlanningAssistant.Reports
{
    public class ReportGenerator
    {
        /// <summary>
        /// The model whose Routes and PlanForDay are read, and whose routes get WasReported set.
        /// </summary>
        DataModel Model;

        /// <summary>
        /// These lists and the city map live as long as the instance and are never cleared in this
        /// class.
        /// </summary>
        List<ChiliReport> _chilli;

        List<FreshReport> _fresh;

        /// <summary>
        /// Maps a hub or customer city to the distinct route hash codes seen through it so far. The
        /// list length is the running route count printed in the consignment records.
        /// </summary>
        Dictionary<string, List<int>> _freshCentralRoutes;

        public ReportGenerator(DataModel model)
        {
            this.Model = model;
             _chilli   = new List<ChiliReport>();
            _fresh = new List<FreshReport>();
            _freshCentralRoutes = new Dictionary<string, List<int>>();
        }

        public void GenerateReport()
        {
            var routes = Model.Routes.Where(r => !r.WasReported && r.isBuildRoute).ToList();
            // RouteNumber goes up once per route. FreshStopNumber keeps running across all routes
            // of this call and is not reset for each route.
            int RouteNumber = 1;
            int FreshStopNumber = 1;

            foreach (var route in routes)
            {

                bool FreshAdded = false;
                foreach (var stop in route.Stops)
                {
                    // On a central cross-dock route, each stop gets a synthetic stop for its
                    // customer's global cross-dock ship-to, which serves as the consignment's
                    // loading point.
                    if (route.IsXDockCentral)
                    {
                        Stop freshStop = new Stop(route, new Customer(stop.Customer.GlobalXDockRecord.ShipToID, false,route.PlanForDate,""));
                        

                        // Records the route under the hub city only once. Example: if two earlier
                        // routes already passed through GLIWICE, this route becomes the third
                        // entry, so its consignments read "GLIWICE 3".
                        if ( _freshCentralRoutes.ContainsKey(freshStop.Customer.City) )
                        {
                            if (_freshCentralRoutes[freshStop.Customer.City].Contains(route.GetHashCode()) == false)
                            {
                                _freshCentralRoutes[freshStop.Customer.City].Add(route.GetHashCode());
                            }
                        }
                        else
                        {
                            List<int> l = new List<int>();
                            l.Add(route.GetHashCode());
                            _freshCentralRoutes.Add(freshStop.Customer.City, l);
                        }

                        _fresh.Add(CreateFreshRecord(freshStop.Customer, stop.Customer, stop, route, FreshStopNumber,RouteNumber));
                        FreshStopNumber++;

                        // On the first stop only, a virtual row for the hub itself is written
                        // before the customer rows, so each central route has exactly one hub row.
                        if (!FreshAdded)
                        {
                            _chilli.Add(CreateChiliRecord(freshStop.Customer, freshStop, freshStop, route, RouteNumber, true));
                            FreshAdded = true;
                        }
                        _chilli.Add(CreateChiliRecord(stop.Customer, stop, freshStop,route, RouteNumber));

                    }
                    else
                    {
                        _chilli.Add(CreateChiliRecord(stop.Customer, stop,null, route, RouteNumber));
                    }

                    // For a cross-dock stop, each customer behind it gets a row in the first list.
                    // A consignment record and a map entry are added only when the stop's TechID
                    // differs from the excluded literal.
                    if (stop.isXdockStop)
                    {
                        foreach (var x in stop.XdocCustomers)
                        {
                            if (stop.Customer.TechID != "PRZELAD_DEBICA")
                            {
                                if (_freshCentralRoutes.ContainsKey(stop.Customer.City))
                                {
                                    if (_freshCentralRoutes[stop.Customer.City].Contains(route.GetHashCode()) == false)
                                    {
                                        _freshCentralRoutes[stop.Customer.City].Add(route.GetHashCode());
                                    }
                                }
                                else
                                {
                                    List<int> l = new List<int>();
                                    l.Add(route.GetHashCode());
                                    _freshCentralRoutes.Add(stop.Customer.City, l);
                                }

                                _fresh.Add(CreateFreshRecord(stop.Customer, x.Customer, x, route, FreshStopNumber, RouteNumber));
                                FreshStopNumber++;
                            }
                            _chilli.Add(CreateChiliRecord(x.Customer, x, stop, route, RouteNumber));
                        }

                    }
                }

                // Set only after all of the route's rows have been built, so an exception part-way
                // through leaves the route unreported.
                route.WasReported = true;
                RouteNumber++;
            }

            SaveToExcelFiles();
        }

        private ChiliReport CreateChiliRecord(Customer customer, Stop stop, Stop freshStop , Route route, int routeNumber, bool isVirtualStop = false)
        {
            DateTimeFormatInfo dtInfo = new CultureInfo("pl-PL").DateTimeFormat;

            ChiliReport rec = new ChiliReport();
            rec.AdresDostawyKlient = customer.Name;
            rec.AdresDostawyMiasto = customer.City + " " + customer.PostalCode;
            rec.AdresDostawyUlica = customer.Address;
            rec.Auto = routeNumber.ToString();
            // TimeWindows must start with four digits in hhmm form. For example, "0830…" gives an
            // 08:30 notice time on the route's unload date; shorter or non-numeric text throws.
            rec.Awizacja = new DateTime(route.UnloadDate.Year, route.UnloadDate.Month, route.UnloadDate.Day,int.Parse(customer.TimeWindows.Substring(0,2)), int.Parse(customer.TimeWindows.Substring(2, 2)), 0);
            rec.Data = route.LoadDateTime.Date;
            // Cross-dock stops, except the virtual hub row, use the stop's own delivery date;
            // every other row uses the route unload date.
            rec.DataRozladunku = stop.IsXdockLocalOrCentral && !isVirtualStop ? stop.DeliveryDateWhenFromXdock.Date: route.UnloadDate.Date;
            rec.Driver = route.DriverName;
            rec.DriverPhone = string.Empty;
            rec.Dzien = dtInfo.GetDayName(route.PlanForDate.DayOfWeek).ToUpper().Substring(0,3);
            rec.GodzZal = route.LoadDateTime;
            rec.KodShipTo = customer.ID;
            rec.Komentarz = route.Annotation;
            // freshStop is read only for a non-virtual cross-dock stop, so it must be non-null
            // there. Otherwise a three-character warehouse code is left-padded, for example "123"
            // becomes "0123", and other lengths are left as they are.
            rec.NazwaChili = (stop.IsXdockLocalOrCentral == true && !isVirtualStop == true ? freshStop.Customer.ID : route.Warehouse.Length == 3 ? "0" + route.Warehouse : route.Warehouse);
            // The virtual hub row counts the deliveries of all stops on the route, a cross-dock
            // stop counts those of its cross-dock customers, and any other row counts only its own
            // customer's deliveries.
            rec.NoDeliveryNotes = isVirtualStop ? route.Stops.Sum(s => s.Customer.Deliveries.Count).ToString() : stop.isXdockStop ? stop.XdocCustomers.Sum(c => c.Customer.Deliveries.Count).ToString() : customer.Deliveries.Count.ToString();
            rec.OpisMagazynu = string.Empty;
            rec.Przeladunek = isVirtualStop ? string.Empty: stop.IsXdockLocalOrCentral ? "1" : string.Empty;
            rec.NrSAP = isVirtualStop ? route.SelectedTSP.TSPID.ToString() : stop.IsXdockLocalOrCentral ? freshStop.Customer.TSPIDdefault.ToString() : route.SelectedTSP.TSPID.ToString();
            rec.Przewoznik = isVirtualStop ? route.SelectedTSP.Name : stop.IsXdockLocalOrCentral ? freshStop.Customer.TSPNameDefault : route.SelectedTSP.Name;
            if (!isVirtualStop && stop.IsXdockLocalOrCentral == true)
            {
                rec.Driver = string.Empty;
            }
            rec.Tractor = String.Empty;
            rec.Trailer = String.Empty;
            rec.TruckCapacity = route.TruckCapacity.ToString();
            string val;
            // Cross-dock stop rows get "reload" for the excluded TechID and "groupage" otherwise.
            // The virtual hub row is also "groupage", and plain stops stay empty.
            if (stop.isXdockStop)
            {
                val = customer.TechID == "PRZELAD_DEBICA" ? "reload" : "groupage";
            }
            else 
            {
                if (isVirtualStop) { val = "groupage"; } else { val = string.Empty; }
            }
            rec.TypTrasySzczegolowej = val;

            return rec;
        }

        private FreshReport CreateFreshRecord(Customer fresh,Customer customer, Stop stop, Route route, int FreshStopNumber, int RouteNumber)
        {
            FreshReport rec = new FreshReport();
            rec.SearchNameZleceniodawcy = "SENDERCODE"; 
            rec.NazwaNadawcy = "EXAMPLE SENDER SP Z O.O.";
            rec.AdresNadawcy = "PRZYKLADOWA 1/1";
            rec.KodPocztowyNadawcy = "00-001";
            rec.MiejscowoscNadawcy = "WARSZAWA";
            rec.IDFresh = fresh.PL0D;
            rec.NazwaMiejscaZaladunku = "FRESH LOGISTICS SP. Z O.O.";
            // For central routes, the loading address comes from the receiving customer's global
            // cross-dock record; otherwise it comes from the fresh-side customer passed in.
            rec.AdresZaladunku = route.IsXDockCentral == true ? customer.GlobalXDockRecord.Street : fresh.Address;
            rec.KodPocztowyZaladunku = route.IsXDockCentral == true ? customer.GlobalXDockRecord.ZipCode : fresh.PostalCode;
            rec.MiejscowoscZaladunku = route.IsXDockCentral == true? customer.GlobalXDockRecord.City : fresh.City;
            rec.IDOdbiorcy = customer.ID;
            rec.NazwaOdbiorcy = customer.Name;
            rec.AdresODbiorcy = customer.Address;
            rec.KodPocztowyOdbiorcy = customer.PostalCode;
            rec.MiejscowoscOdbiorcy = customer.City;
            rec.IDRozladunku = customer.ID;
            rec.NazwaRozladunku = customer.Name;
            rec.AdresRozladunku = customer.Address;
            rec.KodPocztowyRozladunku = customer.PostalCode;
            rec.MiejscowoscRozladunku = customer.City;

            // The order-number list joins, with ", ", only deliveries that have HIP and a
            // non-empty order number. The WZ list below takes every delivery with HIP or SAP.
            // Example: D1 (HIP, "A"), D2 (SAP only) and D3 (HIP, "") give orders "A" and WZ "D1,
            // D2, D3".
            StringBuilder customerOrderNumbers = new StringBuilder();
            foreach (var d in customer.Deliveries)
            {
                if (d.HasHIP && d.NumerZamowieniaKlienta != string.Empty)
                {
                    if (customerOrderNumbers.Length != 0)
                    {
                        customerOrderNumbers.Append(", ");
                    }
                    customerOrderNumbers.Append(d.NumerZamowieniaKlienta);
                }
            }
            rec.NumeryZamowienKlienta = customerOrderNumbers.ToString().Trim();

            StringBuilder del = new StringBuilder();
            foreach (var d in customer.Deliveries)
            {
                if (d.HasHIP || d.HasSAP)
                {
                    if (del.Length != 0)
                    {
                        del.Append(", ");
                    }
                    del.Append(d.DeliveryID);
                }
            }
            rec.NumerDokumentowWZ = del.ToString().Trim();
            rec.NumerReferencyjny = "";
            rec.DataRozladunku = stop.DeliveryDateWhenFromXdock.ToString("yyyy-MM-dd");
            rec.DataZaladunku = route.LoadDateTime.ToString("yyyy-MM-dd");
            if (customer.isAlpro)
            {
                rec.TemperaturPrzewozu = "foam";
            }
            else
            {
                rec.TemperaturPrzewozu = "ff02";
            }

            rec.TypOpakowania = "14";
            rec.LiczbaJednostekTransportowych = customer.PAL.ToString();
            rec.LiczbaOpakowanWymiennychROP = stop.PAL.ToString();
            rec.LiczbaMiejscPaletowych = stop.PAL.ToString();
            // The cast to int drops the fractional part before the value is stored as decimal; for
            // example, 12.7 becomes 12.
            rec.Waga = (decimal)(int)customer.Weight;
            rec.TypTowaru = "art. Spozywcze";
            // The weekend flags follow the cross-dock delivery date, not the route's unload date.
            rec.DostawaWSobote = stop.DeliveryDateWhenFromXdock.DayOfWeek == DayOfWeek.Saturday ? "1" : "0";
            rec.DostawaWNiedziele = stop.DeliveryDateWhenFromXdock.DayOfWeek == DayOfWeek.Sunday ? "1" : "0";
            rec.DostawaWSwieto = "0";
            rec.TrasaFTL = "0";
            rec.PrzesylkaTransferowa = "0";
            rec.LiczbaPorzadkowa = FreshStopNumber.ToString();
            // The hub is chosen the same way as the loading city. Only the two named hubs get a
            // label, and the isAlpro flag overrides it with the "ALPRO" prefix. Each count is read
            // from the map as it stands at that moment, so it includes the current route.
            var hub = route.IsXDockCentral == true ? customer.GlobalXDockRecord.City : fresh.City;
            string RouteInfo = "";
            if (hub == "GRODZISK MAZOWIECKI" || hub == "GLIWICE")
            {
                if (hub == "GRODZISK MAZOWIECKI")
                {
                    RouteInfo = "GRODZISK " + _freshCentralRoutes[hub].Count();
                }
                else
                {
                    RouteInfo = hub + " " + _freshCentralRoutes[hub].Count();
                }


            }
            if (customer.isAlpro) {
                RouteInfo = "ALPRO " + _freshCentralRoutes[hub].Count();
            }
            rec.DodatkoweOkno1 = RouteInfo;
            rec.DodatkoweOkno2 = string.Empty;
            rec.DodatkoweOkno3 = string.Empty;
            rec.DodatkoweOkno4 = string.Empty;
            rec.DodatkoweOkno5 = string.Empty;
            return rec;
        }

        private void SaveToExcelFiles()
        {
            // Both tables and both file names are prepared up front, but a file is written only
            // when its list has rows.
            DataTable fresh = SRTools.ListToDataTable.ToDataTable(_fresh, null);
            DataTable chilli = SRTools.ListToDataTable.ToDataTable(_chilli, null);

            string freshFileName = ReturnFreeFileName("Fresh");
            string chilliFileName = ReturnFreeFileName("Chilli");

            if (_fresh.Count > 0)
            {
                // Column indexes here are 1-based worksheet columns, matched to the column order
                // that ToDataTable produces.
                var format31 = new List<KeyValuePair<int, string>>
                {
                    new KeyValuePair<int, string>(31, "0")
                };
                // The first file's table is named "Table1". The second passes null, so its table
                // takes the worksheet name.
                createExcelFile(fresh, freshFileName, "Fresh", "Table1", true, null, format31);
            }

            if (_chilli.Count > 0)
            {
                var columnsWidth = new List<KeyValuePair<int, double>>
                {
                    new KeyValuePair<int, double>(6, 20), new KeyValuePair<int, double>(7, 20),
                    new KeyValuePair<int, double>(13, 20), new KeyValuePair<int, double>(14, 20),
                };
                var format = new List<KeyValuePair<int, string>>
                {
                    new KeyValuePair<int, string>(7,  "[$-F400]h:mm:ss AM/PM"),
                    new KeyValuePair<int, string>(14, "[$-F400]h:mm:ss AM/PM"),
                };
                createExcelFile(chilli, chilliFileName, "Chilli", null, true, columnsWidth, format);
            }
        }

        string ReturnFreeFileName (string system)
        {
            // Reports go to a DPAReports folder on the current user's desktop, which is created if
            // it is missing.
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + @"\DPAReports";
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            int num = 1;
            string prefDateFull = Model.PlanForDay.ToString("MMdd") + "_";

            // The name is month and day, an underscore, a space, the system and a counter. For
            // example, 5 March gives "0305_ Fresh 1.xlsx"; if that exists, the counter rises to
            // "0305_ Fresh 2.xlsx" and so on. The check only tests for existence, and nothing is
            // reserved until the file is saved.
            string path = $@"{dir}\{prefDateFull} {system} {num}.xlsx";

            while (File.Exists(path))
            {
                num++;
                path = $@"{dir}\{prefDateFull} {system} {num}.xlsx";
            }

            return path;
        }


        private static IXLWorksheet CreateExcel(DataTable dt, string worksheetName, string tableName, bool withHeaders)
        {
            var workbook = new XLWorkbook();
            IXLWorksheet ws;
            // With headers, ClosedXML inserts the DataTable as a table whose first row holds the
            // column names. Without headers, the rows are inserted starting at A1.
            if (!withHeaders)
            {
                ws = workbook.Worksheets.Add(worksheetName);
                ws.Cell(1, 1).Value = dt.AsEnumerable();
            }
            else
                ws = workbook.Worksheets.Add(dt, worksheetName);
            // A null tableName falls back to the worksheet name.
            ws.Tables.First().Name = tableName ?? worksheetName;
            return ws;
        }

        private static void Formatting(
            IXLWorksheet ws,
            IEnumerable<KeyValuePair<int, string>> numberFormat)
        {
            if (numberFormat != null)
            {
                foreach (var kv in numberFormat)
                {
                    // Non-positive column indexes are skipped, because worksheet columns start at
                    // 1.
                    if (kv.Key > 0)
                        ws.Column(kv.Key).Style.NumberFormat.Format = kv.Value;
                }
            }
        }

        private static void AdjustColumnsWidth(IXLWorksheet ws, IEnumerable<KeyValuePair<int, double>> ColumnsWidth)
        {
            if (ColumnsWidth != null)
            {
                foreach (var kv in ColumnsWidth)
                {
                    // Widths that are zero or negative are skipped, which leaves the default width
                    // for that column.
                    if (kv.Value > 0)
                        ws.Column(kv.Key).Width = kv.Value;
                }
            }
        }

        public static void createExcelFile(
            DataTable dt,
            string filePath,
            string worksheetName,
            string tableName,
            bool withHeaders,
            IEnumerable<KeyValuePair<int, double>> ColumnsWidth = null,
            IEnumerable<KeyValuePair<int, string>> NumberFormat = null)
        {
            var ws = CreateExcel(dt, worksheetName, tableName, withHeaders);
            // Disposing the workbook after SaveAs releases it once the file is written, including
            // when formatting or saving throws.
            using (ws.Workbook)
            {
                Formatting(ws, NumberFormat);
                AdjustColumnsWidth(ws, ColumnsWidth);
                ws.Workbook.SaveAs(filePath, new SaveOptions
                {
                    EvaluateFormulasBeforeSaving = false,
                    GenerateCalculationChain = true,
                    ValidatePackage = true,
                });
            }
        }
    }
}
