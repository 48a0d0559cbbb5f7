Attribute VB_Name = "Module1"
Option Explicit

' Mehrwertsteuersatz fuer alle Rechnungen
Public Const MWST_SATZ As Double = 0.19

' Legt eine Rechnung an und zeigt den Bruttobetrag.
Public Sub RechnungErstellen()
    Dim r As Rechnung
    Set r = New Rechnung
    r.Kunde = "Muster GmbH"
    r.PositionHinzufuegen 2, 49.9
    r.PositionHinzufuegen 1, 120
    MsgBox "Brutto: " & Format(r.Brutto, "0.00") & " EUR"
End Sub

' Rundet einen Betrag kaufmaennisch auf zwei Stellen.
Public Function Runden(ByVal betrag As Double) As Double
    Runden = Int(betrag * 100 + 0.5) / 100
End Function

' Schreibt alle Rechnungsdaten ins Direktfenster.
Public Sub Protokoll(ByVal text As String)
    Debug.Print Now & " - " & text
End Sub
