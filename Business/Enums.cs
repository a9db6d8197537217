namespace Business
{
    /// <summary>
    /// 访问日志的模块（与字典MKFL的编码一致）
    /// </summary>
    public enum MODULE
    {
        /// <summary>
        /// Values match the MKFL dictionary codes and are cast to int as the module key in auth and
        /// settings calls.
        /// </summary>
        HOME = 0,
        DIARY = 1,
        PLAN = 2,
        EVENT = 3,
        ACCOUNT = 4,
        DOC = 5,
        PERSON = 6,
        DIC = 7,
        SETTING = 8
    }

    /// <summary>
    /// 授权的业务模块（Auth.DATATYPE）
    /// </summary>
    public enum ModuleEnum
    {
        记账 = 4
    }

    /// <summary>
    /// 访问来源搜索引擎
    /// </summary>
    public enum FROMSS
    {
        BAIDU = 1,
        SUOGOU = 2,
        QIHU360 = 3,
        BING = 4,
        GITEE = 5,
        ZHIHU = 6,
        GOOGLE = 7
    }
}
