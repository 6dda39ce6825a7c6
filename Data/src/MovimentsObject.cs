/// <summary>
/// Holds one movement record's card, date, local and type values as public strings.
/// </summary>
public class MovimentsObject
{
    public string Card;
    public string Date;
    public string Local;
    public string Type;

    public MovimentsObject(string card, string date, string local, string type)
    {
        Card = card;
        Date = date;
        Local = local;
        Type = type;
    }
}
