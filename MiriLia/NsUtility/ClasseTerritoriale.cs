namespace MiriLia.NsUtility;

/// <summary>A building class of a reference standard (e.g. a class of DPCM 5/12/1997 or UNI 11367).</summary>
public class ClasseTerritoriale
{
    public string Id { get; set; }
    public string Name { get; set; }

    public override string ToString() => Name;
}

/// <summary>The limit of an index for one building class.</summary>
public class LimitForClass
{
    public LimitForClass()
    {
    }

    public LimitForClass(string classId, ClasseTerritoriale classe)
    {
        ClassId = classId;
        Classe = classe;
    }

    public string ClassId { get; set; }
    public ClasseTerritoriale Classe { get; set; }
    public double Value { get; set; }
}
