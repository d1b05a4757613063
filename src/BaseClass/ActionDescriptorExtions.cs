/*
 * Reads MVC routing and reflection data off an ActionDescriptor: the action, controller and area
 * route values, the controller's full type name, and attributes declared on the action method or
 * its controller class. Every typed lookup goes through AsControllerAction, so descriptors of
 * other kinds fail the cast. The attribute helpers turn a null reflection result into an empty
 * list, so callers can enumerate or call Any() without null checks. CheckCustomAttributesExist
 * combines both levels, looking at the method first and at the class only if the method has none.
 */
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Allevik.FrameWorkCore.BaseClass
{
    /// <summary>
    /// 扩展方法,用于获取用户定义的特性
    /// </summary>
    public static class ActionDescriptorExtions
    {
        /// <summary>
        /// 将基类转化为可用的ControllerActionDescriptor
        /// </summary>
        /// <param name="actionDesc"></param>
        /// <returns></returns>
        public static ControllerActionDescriptor AsControllerAction(this ActionDescriptor actionDesc)
        {
            // A direct cast, not 'as': a descriptor that is not a ControllerActionDescriptor
            // throws InvalidCastException, while a null descriptor passes through as null.
            return (ControllerActionDescriptor)actionDesc;
        }

        /// <summary>
        /// 获取相关的ActionName
        /// </summary>
        /// <param name="actionDesc">ActionDescriptor</param>
        /// <returns>string</returns>
        public static string GetActionName(this ActionDescriptor actionDesc)
        {
            // A null descriptor yields null through the ?. operator; otherwise the result is
            // whatever routing stored under the "action" key.
            return actionDesc?.RouteValues["action"];
        }

        /// <summary>
        /// 获取相关联的控制器名称
        /// </summary>
        /// <param name="actionDesc"></param>
        /// <returns></returns>
        public static string GetControllerName(this ActionDescriptor actionDesc)
        {
            return actionDesc?.RouteValues["controller"];
        }

        /// <summary>
        /// 获取关联的area名称
        /// </summary>
        /// <param name="actionDesc"></param>
        /// <returns></returns>
        public static string GetAreaName(this ActionDescriptor actionDesc)
        {
            return actionDesc?.RouteValues["area"];
        }
        /// <summary>
        /// 获取控制器名称
        /// </summary>
        /// <param name="actionDesc"></param>
        /// <returns></returns>
        public static string GetControllerTypeName(this ActionDescriptor actionDesc)
        {
            // FullName includes the namespace, e.g. class HomeController in namespace Web gives
            // "Web.HomeController", while GetControllerName gives the route value, normally
            // "Home".
            return actionDesc?.AsControllerAction()?.ControllerTypeInfo?.FullName;
        }
        /// <summary>
        /// 返回特性集合，约束方法
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="actionDesc"></param>
        /// <param name="inherit"></param>
        /// <returns></returns>
        public static IEnumerable<T> GetActionCustomAttributes<T>(this ActionDescriptor actionDesc, bool inherit = false) where T : Attribute
        {
            // inherit is passed straight to GetCustomAttributes, so with true, attributes declared
            // on overridden base methods are returned as well.
            IEnumerable<T> methodAttributes = actionDesc.AsControllerAction()?.MethodInfo?.GetCustomAttributes<T>(inherit);
            if (methodAttributes == null)
            {
                methodAttributes = new List<T>();
            }
            return methodAttributes;
        }

        /// <summary>
        /// 返回特性集合,约束类级别
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="actionDesc"></param>
        /// <param name="inherit"></param>
        /// <returns></returns>
        public static IEnumerable<T> GetControllerCustomAttributes<T>(this ActionDescriptor actionDesc, bool inherit = false) where T : Attribute
        {
            IEnumerable<T> clsAttributeArr = actionDesc.AsControllerAction()?.ControllerTypeInfo?.GetCustomAttributes<T>(inherit);
            if (clsAttributeArr == null)
            {
                clsAttributeArr = new List<T>();
            }
            return clsAttributeArr;
        }

        /// <summary>
        /// 返回目标特性是否存在
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="actionDesc"></param>
        /// <param name="inherit"></param>
        /// <returns></returns>
        public static bool CheckCustomAttributesExist<T>(this ActionDescriptor actionDesc, bool inherit = false) where T : Attribute
        {
            // Method-level attributes are checked first and short-circuit; the controller type is
            // reflected only when the method carries none, so a class-level T counts for every
            // action of that controller.
            IEnumerable<T> methodAttributes = actionDesc.AsControllerAction()?.MethodInfo?.GetCustomAttributes<T>(inherit);
            if (methodAttributes == null)
            {
                methodAttributes = new List<T>();
            }
            if (methodAttributes.Any())
                return true;

            IEnumerable<T> classAttributes = actionDesc.AsControllerAction()?.ControllerTypeInfo?.GetCustomAttributes<T>(inherit);
            if (classAttributes == null)
            {
                classAttributes = new List<T>();
            }

            //特性是否通过类型注册
            return classAttributes.Any();
        }
    }
}
