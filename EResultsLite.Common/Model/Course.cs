/*
 * A course of the competition with its controls in order.
 */
using System;
using System.Collections.Generic;

namespace EResultsLite.Common.Model
{
    public class Course
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public double Length { get; set; }

        public bool Editable { get; set; }

        public int OrderNumber { get; set; }

        public List<Control> Controls { get; set; }

        public Course()
        {
            Controls = new List<Control>();
        }

        public Course(Guid id, string name, bool editable) : this()
        {
            Id = id;
            Name = name;
            Editable = editable;
        }

        public Course(Guid id, string name, double length, List<Control> controls, int orderNumber)
        {
            Id = id;
            Name = name;
            Length = length;
            Controls = controls;
            OrderNumber = orderNumber;
            Editable = true;
        }
    }
}
