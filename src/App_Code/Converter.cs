using System;

/// <summary>
/// Formats shared by the application's pages.
/// </summary>
public class Converter
{
    public string GetDateFormat(string type)
    {
        return "dd-MM-yyyy";
    }
}
