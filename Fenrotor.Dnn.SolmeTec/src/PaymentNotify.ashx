<%@ WebHandler Language="C#" Class="Fenrotor.Dnn.SolmeTec.PaymentNotify" %>
