namespace DravoNia.Modeling.Documentation
{
    /// <summary>
    /// Numbers of development requirements that SpecAttribute links code to; SPEC_459 is requirement 459.
    /// </summary>
    public static class DevelopmentSpec
    {
        /// <summary>
        /// Each value equals the number in its name, so a constant can stand wherever a plain
        /// requirement number is expected. Numbers with no constant here, such as 460 or 464 to
        /// 467, have no named constant to link to.
        /// </summary>
        public const int SPEC_459 = 459;
        public const int SPEC_461 = 461;
        public const int SPEC_462 = 462;
        public const int SPEC_463 = 463;
        public const int SPEC_468 = 468;
        public const int SPEC_469 = 469;
        public const int SPEC_470 = 470;
        public const int SPEC_471 = 471;
        public const int SPEC_472 = 472;
        public const int SPEC_473 = 473;
        public const int SPEC_474 = 474;
        public const int SPEC_475 = 475;
        public const int SPEC_476 = 476;
        public const int SPEC_477 = 477;
        public const int SPEC_478 = 478;
        public const int SPEC_479 = 479;
        public const int SPEC_480 = 480;
        public const int SPEC_481 = 481;
        public const int SPEC_482 = 482;
        public const int SPEC_483 = 483;
        public const int SPEC_484 = 484;
        public const int SPEC_485 = 485;
        public const int SPEC_486 = 486;
        public const int SPEC_487 = 487;
        public const int SPEC_488 = 488;
        public const int SPEC_489 = 489;
        public const int SPEC_490 = 490;
    }
}
