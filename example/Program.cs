// Plays the legacy client's part: Program SERVER PORT USER PASSWORD SQL...
using System;
using System.Linq;
using KAcPrpicBD;

var kactus = new KAcPrpic();
kactus.Set_Appserver(args[0], args[1]);
// A nonzero result means the login failed; the reason is printed and the program exits with 1.
if (kactus.ProgramLogin(new object[] { args[2], args[3] }, out _, out var error) != 0)
{
    Console.WriteLine(error);
    return 1;
}
Console.WriteLine("Fecha del servidor: " + kactus.BuscarFechaServidor());
// Every argument after the fourth is one SQL statement, run in order. Rows that are object[] print
// joined with " | ", and other elements print as they are.
foreach (var sql in args.Skip(4))
{
    if (kactus.EjecutarSQL(new object[] { sql }, out var filas, out error) != 0)
        Console.WriteLine(sql + ": " + error);
    else
        foreach (var fila in (object[])filas)
            Console.WriteLine(fila is object[] valores ? string.Join(" | ", valores) : fila);
}
kactus.Dispose();
return 0;
