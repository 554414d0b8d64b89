using System;

namespace DrameTor.Logger
{
    /// <summary>
    /// Holds a coefficient, a signed offset and an apply flag for each sensor. The device methods
    /// here only return false, so only an override reaches the logger.
    /// </summary>
    public class SensorOffsetBase
    {
        /// <summary>
        /// 内蔵温度センサの補正値を適用するかどうか
        /// </summary>
        public bool TmpConfIS { get; protected set; }
        /// <summary>
        /// 外部温度センサの補正値を適用するかどうか
        /// </summary>
        public bool TmpConfOS { get; protected set; }
        /// <summary>
        /// 内蔵湿度センサの補正値を適用するかどうか
        /// </summary>
        public bool HmdConfIS { get; protected set; }
        /// <summary>
        /// 外部湿度センサの補正値を適用するかどうか
        /// </summary>
        public bool HmdConfOS { get; protected set; }
        /// <summary>
        /// 加速度センサX軸の補正値を適用するかどうか
        /// </summary>
        public bool ShkConfX { get; protected set; }
        /// <summary>
        /// 加速度センサY軸の補正値を適用するかどうか
        /// </summary>
        public bool ShkConfY { get; protected set; }
        /// <summary>
        /// 加速度センサZ軸の補正値を適用するかどうか
        /// </summary>
        public bool ShkConfZ { get; protected set; }
        /// <summary>
        /// 内蔵温度センサ補正：係数
        /// </summary>
        public Int16 TmpCoefIS { get; set; }
        /// <summary>
        /// 内蔵温度センサ補正：オフセット値[℃×10]
        /// </summary>
        public sbyte TmpOffsetIS { get; set; }
        /// <summary>
        /// 外部温度センサ補正：係数
        /// </summary>
        public Int16 TmpCoefOS { get; set; }
        /// <summary>
        /// 外部温度センサ補正：オフセット値[℃×10]
        /// </summary>
        public sbyte TmpOffsetOS { get; set; }
        /// <summary>
        /// 内蔵湿度センサ補正：係数
        /// </summary>
        public Int16 HmdCoefIS { get; set; }
        /// <summary>
        /// 内蔵湿度センサ補正：オフセット値[%rh]
        /// </summary>
        public sbyte HmdOffsetIS { get; set; }
        /// <summary>
        /// 外部湿度センサ補正：係数
        /// </summary>
        public Int16 HmdCoefOS { get; set; }
        /// <summary>
        /// 外部湿度センサ補正：オフセット値[%rh]
        /// </summary>
        public sbyte HmdOffsetOS { get; set; }
        /// <summary>
        /// 加速度センサX軸補正：係数
        /// </summary>
        public Int16 ShkCoefX { get; set; }
        /// <summary>
        /// 加速度センサX軸補正：オフセット値
        /// </summary>
        public sbyte ShkOffsetX { get; set; }
        /// <summary>
        /// 加速度センサY軸補正：係数
        /// </summary>
        public Int16 ShkCoefY { get; set; }
        /// <summary>
        /// 加速度センサY軸補正：オフセット値
        /// </summary>
        public sbyte ShkOffsetY { get; set; }
        /// <summary>
        /// 加速度センサZ軸補正：係数
        /// </summary>
        public Int16 ShkCoefZ { get; set; }
        /// <summary>
        /// 加速度センサZ軸補正：オフセット値
        /// </summary>
        public sbyte ShkOffsetZ { get; set; }


        /// <summary>
        /// コンストラクタ(非公開)
        /// </summary>
        internal SensorOffsetBase()
        {
            // ResetProperties is virtual, so a derived override runs here, before the derived
            // constructor body.
            ResetProperties();
        }

        /// <summary>
        /// プロパティを初期化する
        /// </summary>
        protected virtual void ResetProperties()
        {
            // Defaults are every flag off, every coefficient 1000 and every offset 0.
            TmpConfIS = false;
            TmpCoefIS = 1000;
            TmpOffsetIS = 0;

            TmpConfOS = false;
            TmpCoefOS = 1000;
            TmpOffsetOS = 0;

            HmdConfIS = false;
            HmdCoefIS = 1000;
            HmdOffsetIS = 0;

            HmdConfOS = false;
            HmdCoefOS = 1000;
            HmdOffsetOS = 0;

            ShkConfX = false;
            ShkCoefX = 1000;
            ShkOffsetX = 0;

            ShkConfY = false;
            ShkCoefY = 1000;
            ShkOffsetY = 0;

            ShkConfZ = false;
            ShkCoefZ = 1000;
            ShkOffsetZ = 0;
        }

        protected virtual bool CheckNotSetting(byte[] aSrc, int start)
        {
            // Returns false only when all four bytes from start are 0xFF, true otherwise. start +
            // 3 must lie inside aSrc.
            if (((aSrc[start + 0] == 0xff) && (aSrc[start + 1] == 0xff) && (aSrc[start + 2] == 0xff)) && (aSrc[start + 3] == 0xff))
            {
                return false;
            }
            return true;
        }
        protected virtual Int16 ToCoefVal(byte[] src, int start)
        {
            // BitConverter uses machine byte order, little-endian on the usual platforms, so bytes
            // E8 03 give 1000.
            return BitConverter.ToInt16(src, start);
        }
        protected virtual sbyte ToOffsetVal(byte[] src, int start)
        {
            // Reinterprets the byte as signed. 0xF6 gives -10, which for a temperature offset in
            // ℃×10 is -1.0 ℃.
            return ((sbyte)src[start]);
        }

        /// <summary>
        /// ロガーからセンサ補正値情報を読み出す
        /// </summary>
        /// <returns>True:正常終了 / False:異常終了</returns>
        public virtual bool Read()
        {
            return false;
        }

        /// <summary>
        /// ロガーにセンサ補正値情報を設定する
        /// </summary>
        /// <param name="num">センサ及び各センサの軸のインデックス 0:内蔵温度 1:外部温度 2:内蔵湿度 3:外部湿度 4〜6:加速度センサx/y/z軸 </param>
        /// <param name="coefficient">設定する補正値の非接触通信用/USB通信用:係数</param>
        /// <param name="offset">設定する補正値の非接触通信用/USB通信用:オフセット</param>
        /// <returns>True:正常終了 / False:異常終了</returns>
        public virtual bool Write(Int16 num, Int16 coefficient, Int16 offset)
        {
            return false;
        }

        /// <summary>
        /// ロガーからセンサ補正値情報（即時値）を読み出す
        /// </summary>
        /// <returns>True:正常終了 / False:異常終了</returns>
        /// <remarks>
        /// 本メソッドは温度センサの即時値としてセンサ値そのままのデータ（USB通信用+非接触通信用）の読み出しのみに使用可能です。
        /// </remarks>
        public virtual bool ReadNow()
        {
            return false;
        }

        /// <summary>
        /// ロガーからセンサ補正値情報（即時値）を読み出す(テスト用)
        /// </summary>
        /// <param name="num">センサ及び各センサの軸のインデックス 0:内蔵温度 1:外部温度 2:内蔵湿度 3:外部湿度 4〜6:加速度センサx/y/z軸 </param>
        /// <param name="coefficient">読み出した補正値の非接触通信用/USB通信用:係数</param>
        /// <param name="offset">読み出した補正値の非接触通信用/USB通信用:オフセット</param>
        /// <returns>True:正常終了 / False:異常終了</returns>
        /// <remarks>
        /// このメソッドは、チェック用メソッドになり、温度センサの即時値としてセンサ値そのままのデータ（USB通信用+非接触通信用）以外の値を取得した場合は不正な値を返します。
        /// </remarks>
        public virtual bool WriteTrial(Int16 num, Int16 coefficient, Int16 offset)
        {
            return false;
        }

    }
}
