using System;
using System.Threading;
using SRTools;

// Przykład: Stoper mierzy odcinki pracy, extContains szuka tekstu bez względu na wielkość liter
Stoper stoper = new Stoper("przyklad");

stoper.start("szukanie");
string[] odbiorcy = { "ALPRO Sp. z o.o.", "Sklep Alpro", "Piekarnia" };
foreach (string odbiorca in odbiorcy)
{
    Console.WriteLine("{0,-20} ALPRO: {1}", odbiorca, odbiorca.extContains("alpro", StringComparison.OrdinalIgnoreCase));
}

stoper.start("czekanie");
Thread.Sleep(50);

stoper.printTimes();
