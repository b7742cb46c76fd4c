namespace WelreLio._xxxxxx__xx__xx_xxxxxx
{
    /// <summary>
    /// 有Key的泛型接口
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IKeyedItem<T>
    {
        T Key { get; }
    }
}
