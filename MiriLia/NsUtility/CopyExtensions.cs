using System.Reflection;
using System.Runtime.CompilerServices;

namespace MiriLia.NsUtility;

/// <summary>Deep copy of an object graph (lists of results, result views).</summary>
public static class CopyExtensions
{
    /// <summary>
    /// A copy of obj that shares no object with it: every object it reaches is copied once (shared
    /// references stay shared in the copy). The view models it refers to (its parent) are kept, not copied,
    /// and the copy has no event subscribers.
    /// </summary>
    public static T Copy<T>(this T obj) => (T)Copia(obj, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), true);

    private static object Copia(object obj, Dictionary<object, object> copiati, bool radice)
    {
        if (obj == null || obj is string || obj is Type || obj is Delegate || obj.GetType().IsPrimitive || obj.GetType().IsEnum || (!radice && obj is ViewModelBase))
            return obj;
        if (copiati.TryGetValue(obj, out var copia))
            return copia;
        if (obj is Array array)
        {
            var copiaArray = (Array)array.Clone();
            copiati[obj] = copiaArray;
            var elemento = array.GetType().GetElementType();
            if (elemento.IsPrimitive || elemento.IsEnum || elemento == typeof(string))
                return copiaArray;
            var indici = new int[array.Rank];
            for (int i = 0; i < array.Length; i++)
            {
                for (int d = array.Rank - 1, resto = i; d >= 0; resto /= array.GetLength(d), d--)
                    indici[d] = resto % array.GetLength(d);
                copiaArray.SetValue(Copia(array.GetValue(indici), copiati, false), indici);
            }
            return copiaArray;
        }
        copia = RuntimeHelpers.GetUninitializedObject(obj.GetType());
        if (!obj.GetType().IsValueType)
            copiati[obj] = copia;
        for (var tipo = obj.GetType(); tipo != null; tipo = tipo.BaseType)
            foreach (var campo in tipo.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                campo.SetValue(copia, typeof(Delegate).IsAssignableFrom(campo.FieldType) ? null : Copia(campo.GetValue(obj), copiati, false));
        return copia;
    }
}
