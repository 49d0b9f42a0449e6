namespace Quavelix.Domain.Models
{
    //Enumeration sur le type d'indice. Utilisé notamment pour l'interprétation.
    public enum IndiceType
    {
        //Défaut
        None,
        //Indice Général Stanford-Binet
        Qifa,
        //Indice Qit WISCIV
        Qit,
        //Indice AG indice Stanford-Binet
        Iag,
        //Indice ICV WISCIV
        Icv,
        //Indice IRP WISCIV
        Irp,
        //Indice IMT WISCIV
        Imt,
        //Indice IVT WISCIV
        Ivt,
        //Indice ICC WISCIV
        Icc,
        //Indice GF CHC
        Gf,
        //Indice GV CHC
        Gv,
        //Indice GS CHC
        Gs,
        //Indice GSM CHC
        Gsm,
        //Indice GC CHC
        Gc
    }
}
