' Zastępstwo (stand-in) skryptu SAP GUI: SAP GUI jest programem-gospodarzem i nie jest tu dostępny.
' Zamiast eksportu z SAP kopiuje plik Dane_SAP_export.csv (obok skryptu) do
' ..\TransportTelvovik\Source\Dane_SAP.csv względem folderu programu - plik, który czyta konfiguracja DaneSAP.
Option Explicit
Dim fso, scriptDir, programDir, targetDir
Set fso = CreateObject("Scripting.FileSystemObject")
scriptDir = fso.GetParentFolderName(WScript.ScriptFullName)
programDir = fso.GetParentFolderName(fso.GetParentFolderName(scriptDir))
targetDir = fso.BuildPath(fso.GetParentFolderName(programDir), "TransportTelvovik")
If Not fso.FolderExists(targetDir) Then fso.CreateFolder targetDir
targetDir = fso.BuildPath(targetDir, "Source")
If Not fso.FolderExists(targetDir) Then fso.CreateFolder targetDir
fso.CopyFile fso.BuildPath(scriptDir, "Dane_SAP_export.csv"), fso.BuildPath(targetDir, "Dane_SAP.csv"), True
