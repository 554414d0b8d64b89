namespace DrameTor.NFC.PaSoRi
{
    /// <summary>
    /// FelicaのIDmを取得するインターフェース
    /// </summary>
    public interface IFeliCa
    {
        /// <summary>
        /// IDm属性
        /// </summary>
        string IDm { get; }

        /// <summary>
        /// 開く
        /// </summary>
        /// <returns>状態</returns>
        bool Open();

        /// <summary>
        /// 閉じる
        /// </summary>
        /// <returns>状態</returns>
        bool Close();

        /// <summary>
        /// ポーリング
        /// </summary>
        /// <param name="systemcode">システムコード</param>
        /// <param name="timeslot">タイムスロット</param>
        /// <returns>カード検出の状態</returns>
        bool Polling(int systemcode, int timeslot);
    }
}
