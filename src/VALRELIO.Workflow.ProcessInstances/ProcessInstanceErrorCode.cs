namespace VALRELIO.Workflow.ProcessInstances
{
    /// <summary>
    /// 流程实例的错误代码。其格式为：错误代码$错误名称
    /// </summary>
    public static class ProcessInstanceErrorCode
    {
        /// <summary>
        /// 处理者的输入变量为空
        /// </summary>
        public const string INPUT_VARIABLE_EMPTY = "000001$INPUT_VARIABLE_EMPTY";

        /// <summary>
        /// 处理者的输出变量为空
        /// </summary>
        public const string OUTPUT_VARIABLE_EMPTY = "000002$OUTPUT_VARIABLE_EMPTY";

        /// <summary>
        /// 未知的处理者类型
        /// </summary>
        public const string UNKNOW_HANDLER_TYPE = "000003$UNKNOW_HANDLER_TYPE";

        /// <summary>
        /// 未知的单元类型
        /// </summary>
        public const string UNKNOW_UNIT_TYPE = "000004$UNKNOW_UNIT_TYPE";

        /// <summary>
        /// 未找到节点实例
        /// </summary>
        public const string NOT_FOUND_NODE_INSTANCE = "000005$NOT_FOUND_NODE_INSTANCE";

        /// <summary>
        /// 未找到用户任务的规则
        /// </summary>
        public const string NOT_FOUND_USER_RULE = "000006$NOT_FOUND_USER_RULE";

        /// <summary>
        /// 未找到知会任务的规则
        /// </summary>
        public const string NOT_FOUND_ADVANCE_RULE = "000007$NOT_FOUND_ADVANCE_RULE";

        /// <summary>
        /// 未找到退回任务的规则
        /// </summary>
        public const string NOT_FOUND_BACK_RULE = "000008$NOT_FOUND_BACK_RULE";

        /// <summary>
        /// 未找到开始任务的规则
        /// </summary>
        public const string NOT_FOUND_START_RULE = "000009$NOT_FOUND_START_RULE";

        /// <summary>
        /// 未找到中间任务的规则
        /// </summary>
        public const string NOT_FOUND_TRANS_RULE = "0000018$NOT_FOUND_TRANS_RULE";

        /// <summary>
        /// 处理者节点实例为空
        /// </summary>
        public const string NULL_HANDLER_NODE_INSTANCE = "000010$NULL_HANDLER_NODE_INSTANCE";

        /// <summary>
        /// 未知的处理者节点实例
        /// </summary>
        public const string UNKNOW_HANDLER_NODE_INSTANCE = "000011$UNKNOW_HANDLER_NODE_INSTANCE";

        /// <summary>
        /// 未在执行上下文中找到节点
        /// </summary>
        public const string NOT_FOUND_NODE_IN_CONTEXT = "000012$NOT_FOUND_NODE_IN_CONTEXT";

        /// <summary>
        /// 未在执行上下文中找到节点实例
        /// </summary>
        public const string NOT_FOUND_NODE_INSTANCE_IN_CONTEXT = "000013$NOT_FOUND_NODE_INSTANCE_IN_CONTEXT";

        /// <summary>
        /// 未在执行上下文中找到过程
        /// </summary>
        public const string NOT_FOUND_PROCESS_IN_CONTEXT = "000014$NOT_FOUND_PROCESS_IN_CONTEXT";

        /// <summary>
        /// 未找到审批任务的规则
        /// </summary>
        public const string NOT_FOUND_APPROVAL_RULE = "0000015$NOT_FOUND_APPROVAL_RULE";

        /// <summary>
        /// 未找到投票任务的规则
        /// </summary>
        public const string NOT_FOUND_VOTE_RULE = "0000016$NOT_FOUND_VOTE_RULE";

        /// <summary>
        /// 节点未为任务节点
        /// </summary>
        public const string NODE_NOT_TASK= "0000017$NODE_NOT_TASK";
    }
}
