Option Explicit

' Sends a prompt to the OpenAI chat API and returns the answer.
' Example:  MsgBox AskOpenAI("Explain VBA in one sentence.")
Public Function AskOpenAI(ByVal sPrompt As String, Optional ByVal sSystemPrompt As String = "") As String
    Dim client As New clsOpenAIClient

    If Len(sSystemPrompt) > 0 Then
        client.AddMessage "system", sSystemPrompt
    End If
    client.AddMessage "user", sPrompt

    AskOpenAI = client.SendRequest()
    If Len(client.LastError) > 0 Then
        Debug.Print client.LastError
    End If
End Function

Public Sub TestOpenAI()
    MsgBox AskOpenAI("Explain in one sentence what VBA is.")
End Sub