/*
 * Declares no members, so an instance carries no data.
 */
using System;
using System.Collections.Generic;
using Fenrotor.Business.Fenrotor.SolmeTec;

namespace Fenrotor.Dnn.SolmeTec.Models
{
    public class CartViewModel
    {
    }
}
